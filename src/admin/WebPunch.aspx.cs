/*
 * Builds the employee time sheet page. Page_Load checks permissions, fills the add-period dialog
 * lists and reads the report date range. RenderReport loads punches through FindPunches, which
 * merges close consecutive punches and writes those merges back to the database. It then adds live
 * entries for employees who are currently punched in and emits one HTML table per employee,
 * optionally grouped by store. Users without punch management see only their own punches, and
 * cmdAdd_Click stores a manually entered period for the chosen employee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
  public partial class PunchPage : AdminPage
  {
    /// <summary>
    /// Filled by GetDateFromTo on every load, postbacks included; FindPunches and RenderReport read
    /// these values.
    /// </summary>
    private DateTime _from = DateTime.MinValue;
    private DateTime _to = DateTime.MinValue;
    /// <summary>
    /// Captured once per request and used as the punch-out time of live entries. This lets
    /// RenderByStore recognize those entries by exact equality with this value.
    /// </summary>
    private readonly DateTime _currentTime = DateTime.Now;

    /// <summary>
    /// The colon is escaped because custom formats require it. For a TimeSpan, hh is the hours
    /// component without the days.
    /// </summary>
    private const string TimeFormat = "HH\\:mm";
    private const string TimespanFormat = "hh\\:mm";

    protected ucDateRangePicker ucDateRangePicker;
    protected HtmlGenericControl cmdAddOpenDialog;
    protected DropDownList lstAddEmployee;
    protected TextBox txtAddDate;
    protected TextBox txtAddFromHours;
    protected TextBox txtAddFromMinutes;
    protected TextBox txtAddToHours;
    protected TextBox txtAddToMinutes;
    protected HtmlGenericControl divStores;
    protected DropDownList lstStore;
    protected Button cmdAdd;

    protected void Page_Load(object sender, EventArgs e)
    {
      SessionVariable.EnsurePermission(Pos.Shared.Permission.OpenCashDrawer);
      // Without punch management, the user is limited to their own punches and cannot open the add
      // dialog.
      bool canSeeAll = SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployeePunch);
      if (!canSeeAll)
      {
        if (SessionVariable.CurrentEmployee == null)
        {
          UserMessage.AddMessage(MsgCategory.Error, "Erreur, employé connecté non assigné");
          return;
        }
        cmdAddOpenDialog.Visible = false;
      }
      if (!IsPostBack)
      {
        if (canSeeAll)
        {
          // The employee list is filled only for managers, and only with employees the session may
          // view. cmdAdd_Click does nothing when this list has no selection.
          foreach (Oblelor.Employee employee in Db.Employees.Find())
          {
            if (SessionVariable.CanViewEmployee(employee))
              lstAddEmployee.Items.Add(new ListItem(employee.Username, employee.Id.ToString()));
          }
        }
        divStores.Visible = Pos.Shared.DatabaseInterface.IsMultipleStore;
        // Get all stores
        foreach (var v in Pos.Shared.DatabaseInterface.StoresWithAccess)
        {
          lstStore.Items.Add(new ListItem(v.Name, v.Id.ToString()));
        }
        // With several stores, an empty choice with value 0 is appended, which cmdAdd_Click maps
        // to the default store. A single store is preselected instead.
        if (lstStore.Items.Count > 1)
        {
          lstStore.Items.Add(new ListItem("", "0"));
        }
        else
        {
          lstStore.SelectedIndex = 0;
        }
      }
      AdminReportUtil.GetDateFromTo(Context, out _from, out _to, AdminReportDefaultTimeFrame.ThisWeek, true);
      if (SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployee))
      {
        Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_currentlyOnline", new Oblelor.View.ViewEmployeesOnline(Db, new Oblelor.Database.SqlServer.SqlServerComputer(), Db.EmployeeOnline.Find(), SessionVariable.CurrentEmployee));
      }
    }

    protected string RenderReport()
    {
      var sb = new StringBuilder();
      sb.Append("<h2>Rapport de feuille de temps</h2>");
      var punches = FindPunches(out bool mergedOccured);
      // The first list still contains punches that were deleted during merging, so the punches are
      // reloaded from the database. Only one reload is done.
      if (mergedOccured)
        punches = FindPunches(out mergedOccured); //Recall find punch again in order to merge multiple merge occuring at the same time
      // Live entries are added only when the range covers today and the user manages punches. Each
      // has Id 0 and ends at _currentTime.
      if (_from <= DateTime.Today && _to > DateTime.Today && SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployeePunch))
      {
        foreach (var employeeOnline in Db.EmployeeOnline.Find())
        {
          var employee = Db.Employees.Get(employeeOnline.IdEmployee);
          if (employee != null)
          {
            punches.Add(new Oblelor.Punch { IdStore = employeeOnline.IdStore, IdEmployee = employee.Id, Name = employee.Username, TimePunchIn = employeeOnline.DatePunchIn, TimePunchOut = _currentTime });
          }
        }
      }
      if (Pos.Shared.Settings.Current.PunchsGroupByStore)
      {
        // Grouping keeps the order of punches within each store. Without grouping, a single
        // section is rendered under an empty heading.
        var groupPerStore = punches.GroupBy(p => p.IdStore, p => p);
        foreach (var g in groupPerStore)
        {
          RenderByStore(sb, Db.Stores.GetStoreName(g.Key), g);
        }
      }
      else
      {
        RenderByStore(sb, null, punches);
      }
      return sb.ToString();
    }

    private List<Oblelor.Punch> FindPunches(out bool mergedOccured)
    {
      // Throws instead of returning an empty list when no employee is logged in.
      if (SessionVariable.CurrentEmployee == null)
        throw new Oblelor.OblelorException("Employee not connected");

      List<Oblelor.Punch> punches;
      if (!SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployeePunch))
      {
        punches = Db.Punchs.FindByEmployee(SessionVariable.CurrentEmployee.Id, _from, _to);
      }
      else
      {
        punches = Db.Punchs.FindByStores(SessionVariable.CurrentEmployee?.Stores, _from, _to);
      }
      // The merge loop depends on this ordering by name, then by effective punch-in, because it
      // compares each punch only with the previous one of the same name.
      var orderedPunches = punches.OrderBy(p => p.Name).ThenBy(p => p.TimePunchInEffective).ToList();

      // Merge punches that are at most 5 minutes appart
      var groupped = orderedPunches.GroupBy(p => p.Name);
      mergedOccured = false;
      foreach (var emp in groupped)
      {
        Oblelor.Punch lastPunch = null;
        foreach (var punch in emp)
        {
          // A merge requires both punches to be mergeable and in the same store, with the next
          // punch-in less than five minutes after the previous punch-out. Raw times are used here,
          // not corrected ones.
          if (lastPunch != null && punch.CanBeMerge && lastPunch.CanBeMerge)
          {
            if (punch.TimePunchIn.Subtract(TimeSpan.FromMinutes(5)) < lastPunch.TimePunchOut && punch.IdStore == lastPunch.IdStore)
            {
              // For example, 09:00–12:00 followed by 12:03–15:00 gives -0.05 hours here, so the
              // first becomes 09:00–15:00 and the second is deleted. The difference reaches 10
              // only when the previous punch-out lies at least ten hours after this punch-in.
              if ((lastPunch.TimePunchOut.Subtract(punch.TimePunchIn).TotalHours < 10)) // Bogue fix where employee forgot te punch out for dayN and punch in for dayN+1 and we end up with a bogus 22h in the fiche de temps
              {
                new Oblelor.LogToFile("punch-merge").Log(new { Employee = Db.Employees.GetEmployeeName(punch.IdEmployee), PunchIn = punch.TimePunchIn.ToShortTimeString(), PunchOut = punch.TimePunchOut.ToShortTimeString(), PreviousPunchIn = lastPunch.TimePunchIn.ToShortTimeString(), PreviousPunchOut = lastPunch.TimePunchOut.ToShortTimeString() });
                lastPunch.TimePunchOut = punch.TimePunchOut;
                Db.Punchs.Upsert(lastPunch);
                Db.Punchs.Delete(punch.Id);
                mergedOccured = true;
                // lastPunch is kept unchanged so that later punches can chain onto the extended
                // period.
                continue;
              }


            }
          }
          lastPunch = punch;
        }
      }

      return orderedPunches;
    }

    private void RenderByStore(StringBuilder sb, string storeName, IEnumerable<Oblelor.Punch> punches)
    {
      sb.AppendFormat("<h3>{0}</h3>", System.Web.HttpUtility.HtmlEncode(storeName));
      foreach (var emp in punches.GroupBy(p => p.Name))
      {
        // The employee is looked up from the group's first punch. An unknown employee is still
        // rendered; only an employee with punching disabled is skipped.
        var employee = Db.Employees.Get(emp.First().IdEmployee);
        if (employee != null && employee.IsPunchDisable)
        {
          continue;
        }

        var total = Pos.Shared.UtilWeb.Sum(emp, p => p.TimeWorked);
        // The header shows the total both as hours:minutes and as decimal hours; for example,
        // seven and a half hours renders as 7:30 and 7.50 in the current culture.
        sb.AppendFormat("<table class=punchTable><thead><tr><td colspan=3>{0}</td><td>{1}:{2}</td><td>{3:n2}</td></tr></thead><tbody>", System.Web.HttpUtility.HtmlEncode(emp.Key), (int)total.TotalHours, total.ToString("mm"), total.TotalHours);

        DateTime? lastTime = null;
        foreach (var p in emp)
        {
          sb.Append("<tr><td>");
          // Approval boxes are shown only to managers, and never on live rows.
          if (p.TimePunchOut != _currentTime && SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployeePunch))
          {
            if (p.Approved)
              sb.Append(string.Format("<span class='fa fa-check-square-o'  data-id={0}></span>", p.Id));
            else
              sb.Append(string.Format("<span class='fa fa-square-o' data-id={0}></span>", p.Id));
          }

          sb.AppendFormat("</td><td>{0}</td><td><span data-id={1} class='", p.Date.ToString("dddd d MMMM"), p.Id);
          if (SessionVariable.HasPermission(Pos.Shared.Permission.ManageEmployeePunch) || p.IdEmployee == SessionVariable.CurrentEmployee?.Id)
          {
            // For managers or the punch owner, stored punches get the editTime class and live
            // entries (Id 0) get the live class.
            if (p.Id != 0)
              sb.Append("editTime");
            else
              sb.Append("live");
          }

          if (p.Cancel)
            sb.Append(" strike");
          else if (lastTime.HasValue && p.TimePunchInEffective < lastTime.Value)
            sb.Append(" timeError");

          if (p.IsAdminTask)
          {
            sb.Append(" admintask");
          }

          sb.Append("'>");
          if (!string.IsNullOrWhiteSpace(p.Notes))
            sb.AppendFormat("<i class='fa fa-file-text' title='{0}'></i>", System.Web.HttpUtility.HtmlEncode(p.Notes));
          // A corrected time shows the effective value, with the original punch time in the
          // tooltip.
          if (p.TimePunchInCorrected.HasValue && !p.Cancel)
            sb.AppendFormat("<span class=timeCorrected title='{1}'>{0}</span>", p.TimePunchInEffective.ToString(TimeFormat), p.TimePunchIn.ToString(TimeFormat));
          else
            sb.Append(p.TimePunchInEffective.ToString(TimeFormat));
          sb.Append(" → ");
          var classList = new List<string>();

          if (p.TimePunchOutCorrected.HasValue && !p.Cancel)
            classList.Add("timeCorrected");
          else if (p.TimePunchOutEffective.TimeOfDay.TotalHours > 23.9)
            classList.Add("timeout");

          if (p.TimePunchOut == _currentTime)
            classList.Add("currentlyOnline");

          sb.AppendFormat("<span class={2} title='{1}'>{0}</span>", p.TimePunchOutEffective.ToString(TimeFormat), p.TimePunchOut.ToString(TimeFormat), String.Join(" ", classList));

          if (p.IsAdminTask)
          {
            sb.Append("<i title='Tâche administrative' class='fa fa-university'> </i>");
          }

          // Cancelled rows leave both duration cells empty, but they still set lastTime for the
          // next row's overlap check.
          sb.AppendFormat("</span></td><td>{0}</td><td>{1}</td>", p.Cancel ? null : p.TimeWorked.ToString(TimespanFormat), p.Cancel ? null : p.TimeWorked.TotalHours.ToString("n2"));
          sb.Append("</tr>");
          lastTime = p.TimePunchOutEffective;
        }
        sb.Append("</tbody></table>");
      }
    }

    protected void cmdAdd_Click(object sender, EventArgs e)
    {
      if (string.IsNullOrWhiteSpace(txtAddDate.Text))
      {
        UserMessage.AddMessage(MsgCategory.ErrorWithHeader, "Vous devez choisir une date", titleOverride: "Impossible d'ajouter la période de temps");
        return;
      }
      var selectedEmployee = lstAddEmployee.SelectedItem;
      // Nothing is saved when no employee is selected, which is always the case for users who are
      // not managers.
      if (selectedEmployee != null)
      {
        var punch = new Oblelor.Punch();
        punch.IdEmployee = int.Parse(selectedEmployee.Value);
        punch.Name = selectedEmployee.Text;
        punch.IdStore = Pos.Shared.Util.ToInt(lstStore.SelectedValue, 0);
        if (punch.IdStore == 0)
        {
          punch.IdStore = Settings.IdStoreDefault;
        }
        var date = AdminReportUtil.ParseDate(txtAddDate.Text);
        // Raw and corrected punch-in are set to the same value: the date plus the entered hours
        // and minutes, with non-numeric fields counting as 0. For example, 8 and 30 give 08:30.
        punch.TimePunchIn = (DateTime)(punch.TimePunchInCorrected = date.AddHours(Pos.Shared.Util.StrToInt(txtAddFromHours.Text, 0)).AddMinutes(Pos.Shared.Util.StrToInt(txtAddFromMinutes.Text, 0)));
        punch.TimePunchOut = (DateTime)(punch.TimePunchOutCorrected = date.AddHours(Pos.Shared.Util.StrToInt(txtAddToHours.Text, 0)).AddMinutes(Pos.Shared.Util.StrToInt(txtAddToMinutes.Text, 0)));
        // Both times fall on the same date, so an end at or before the start is rejected, and that
        // includes a period crossing midnight.
        if (punch.TimePunchOutCorrected <= punch.TimePunchInCorrected)
        {
          UserMessage.AddMessage(MsgCategory.Error, "La time de fin doit être après la temps du début :)", titleOverride: "Impossible d'ajouter la période de temps");
          return;
        }

        Db.Punchs.Upsert(punch);
        UserMessage.AddMessage(MsgCategory.Information, "Période de temps ajouté");
      }
    }

  }
}
