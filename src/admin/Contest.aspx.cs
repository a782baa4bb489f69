/*
 * Page for a customer contest. It shows how many customers are entered, draws one random winner
 * and reports their name, email and phone, and can clear every entry to start a new contest.
 */
using Pos.Shared;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSite;

namespace WebSite.Admin
{
    public partial class Contest : AdminPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Requires the MailChimp permission.
            SessionVariable.EnsurePermission(Permission.MailChimp);
        }

        protected int NbCustomerContest
        {
            get
            {
                // Counts entrants each time the property is read. The (nolock) hint reads without
                // waiting on locks, so the count can include uncommitted changes.
                using (System.Data.SqlClient.SqlConnection conn = Sql.GetConnection())
                {
                    System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand("select count(*) from customer (nolock) where contest = 1", conn);

                    return Sql.DbNullToInt(comm.ExecuteScalar());
                }
            }
        }
        protected void cmdContest_Click(object sender, EventArgs e)
        {
            using (System.Data.SqlClient.SqlConnection conn = Sql.GetConnection())
            {
                // ORDER BY NEWID() shuffles the entrants, so TOP 1 picks a random one. Drawing
                // does not clear the entry, so the same customer can win again.
                System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand("SELECT TOP 1 id FROM customer (nolock) where contest = 1 ORDER BY NEWID()", conn);

                var customer = Db.Customers.Get(Sql.DbNullToInt(comm.ExecuteScalar()));
                // When Get returns no customer, for example because nobody is entered, the warning
                // is shown instead of a winner.
                if (customer != null)
                {
                    var sb = new StringBuilder();
                    sb.Append(customer.Name);
                    // Email and phone are appended only when non-blank, each after a space.
                    if (!string.IsNullOrWhiteSpace(customer.Email))
                    {
                        sb.AppendFormat(" {0}", customer.Email);
                    }
                    if (!string.IsNullOrWhiteSpace(customer.Phone))
                    {
                        sb.AppendFormat(" {0}", customer.Phone);
                    }
                    UserMessage.AddMessage(MsgCategory.Success, sb.ToString(), "Gagnant du concours");
                }
                else
                {
                    UserMessage.AddMessage(MsgCategory.Warn, "Pas de participant, pas de gagnant!", "Concours");
                }
            }
        }

        protected void cmdNewContest_Click(object sender, EventArgs e)
        {
            // Clears the contest flag and saves each customer one at a time. If a save fails
            // partway, the earlier customers stay cleared.
            foreach (var customer in Db.Customers.FindInContest())
            {
                customer.Contest = false;
                customer.Save();
            }
        }
    }
}
