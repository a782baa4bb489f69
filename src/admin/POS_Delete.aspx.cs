/*
 * Deletes a point of sale after moving its orders, gift cards and cashier counts to another point
 * of sale in the same store. The drop-downs are filled in sequence: choosing a store lists its
 * points of sale with their order counts, and choosing one to delete lists the others as
 * replacements. Only choosing a replacement enables the delete button, and each earlier step
 * disables it again so a stale choice cannot be submitted. The chosen values are read back on
 * every postback through IdStoreSelected, IdPosToDelete and IdPosToReplace.
 */
namespace WebSite.Admin
{
    using Oblelor.Database;
using Pos.Shared;
    using System;
    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using static WebSite.Admin.POS_Delete;

    public partial class POS_Delete : AdminPage
    {

        /// <summary>
        /// Describes one deletion and is written to the pos-delete log as JSON before any row is
        /// changed.
        /// </summary>
        public class ReplacementPos
        {
            public int IdStore;
            public int IdPosDelete;
            public int IdPosReplaced;
        }

        protected DropDownList lstStore;
        protected DropDownList lstPosToDelete;
        protected DropDownList lstPOSTOReplace;
        protected Button cmdDelete;

        protected void Page_Load(object sender, EventArgs e)
        {
            WebSite.SessionVariable.EnsurePermission(Permission.Administration);

            if (IsPostBack == false)
            {
                // The empty first item leaves no store chosen until the user picks one.
                lstStore.Items.Add(string.Empty);

                foreach (var store in  Db.Stores.Find())
                {
                    lstStore.Items.Add(new ListItem(store.Name, store.Id.ToString()));
                }

                cmdDelete.Enabled = false;
            }
        }

        int IdStoreSelected { get { return Util.StrToInt(lstStore.SelectedValue); } }
        int IdPosToDelete { get { return Util.StrToInt(lstPosToDelete.SelectedValue); } }
        int IdPosToReplace { get { return Util.StrToInt(lstPOSTOReplace.SelectedValue); } }

        protected void lstStore_SelectedIndexChanged(object sender, EventArgs e)
        {
            lstPosToDelete.Items.Clear();
            lstPosToDelete.Items.Add(string.Empty);

            foreach (var pos in PointOfSale.Find(IdStoreSelected))
            {
                // Each entry shows the point of sale's order count, so the user can see how many
                // orders the move will touch.
                lstPosToDelete.Items.Add(new ListItem($"{pos.Name} - {NbTransaction(pos.Id)} transaction(s)", pos.Id.ToString()));
            }

            cmdDelete.Enabled = false;
        }

        protected void lstPosToDelete_SelectedIndexChanged(object sender, EventArgs e)
        {
            lstPOSTOReplace.Items.Clear();
            lstPOSTOReplace.Items.Add(string.Empty);

            foreach (var pos in PointOfSale.Find(IdStoreSelected))
            {
                // The point of sale being deleted is left out so it cannot be its own replacement.
                if(pos.Id != IdPosToDelete)
                    lstPOSTOReplace.Items.Add(new ListItem(pos.Name, pos.Id.ToString()));
            }

            cmdDelete.Enabled = false;
            // The button text names the point of sale that will be deleted.
            cmdDelete.Text = "Supprimer " + PointOfSale.POSToString(PointOfSale.Select(IdPosToDelete));
        }

        static int NbTransaction(int idPos)
        {
            // Counts the orders for one point of sale, read with nolock.
            return Sql.DbNullToInt(
                Sql.ExectScalar(string.Format("select count(*) from [order] (nolock) where idPos = {0}", idPos))
                );
        }

        protected void lstPOSTOReplace_SelectedIndexChanged(object sender, EventArgs e)
        {
            int count = NbTransaction(IdPosToDelete);
            UserMessage.AddMessage(MsgCategory.Warning, "Transactions affectés: " + count.ToString());

            // The button is enabled only once a replacement with a nonzero id is chosen.
            cmdDelete.Enabled = IdPosToReplace != 0;
        }

        protected void cmdDelete_Click(object sender, EventArgs e)
        {
            ReplacementPos posReplacement = new ReplacementPos();
            posReplacement.IdStore = IdStoreSelected;
            posReplacement.IdPosDelete = IdPosToDelete;
            posReplacement.IdPosReplaced = IdPosToReplace;
            Pos.LogFile.LogJson("pos-delete", posReplacement);

            // Orders move first, and the result of each update is reported as the number of rows
            // moved.
            int count = Sql.DbNullToInt(
                Sql.ExectSql($"update [order] set idpos = {IdPosToReplace} where idpos = {IdPosToDelete}")
               );

            UserMessage.AddMessage(MsgCategory.Information, $"Replacement fait sur {count} transaction(s)");

            count = Sql.DbNullToInt(
                Sql.ExectSql($"update gift set idpos = {IdPosToReplace} where idpos = {IdPosToDelete}")
            );
            if (count > 0)
                UserMessage.AddMessage(MsgCategory.Information, $"Replacement fait sur {count} cartes cadeaux");

            count = Sql.DbNullToInt(
                Sql.ExectSql($"update CashierCounts set idpos = {IdPosToReplace} where idpos = {IdPosToDelete}")
            );
            if(count > 0)
                UserMessage.AddMessage(MsgCategory.Information, $"Replacement fait sur {count} décomptes de caisse");

            // The point of sale row is deleted only after orders, gift cards and cashier counts
            // all point to the replacement.
            Sql.ExectSql($"delete from pos where id = {IdPosToDelete}");

            // Reloading the list for the same store refreshes the order counts, and clearing the
            // replacement list leaves the button disabled.
            lstStore_SelectedIndexChanged(sender, e);
            lstPOSTOReplace.Items.Clear();
        }
    }
}
