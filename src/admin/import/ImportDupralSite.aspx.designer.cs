namespace WebSite.Admin.import
{
    public partial class ImportDupralSite
    {
        protected global::System.Web.UI.WebControls.TextBox txtUrlStart;

        protected global::System.Web.UI.WebControls.Button cmdFindPages;
    }
}
