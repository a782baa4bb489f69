namespace WebSite.Admin
{
    public partial class Contest
    {
        protected global::System.Web.UI.WebControls.Button cmdContest;

        protected global::System.Web.UI.WebControls.Button cmdNewContest;
    }
}
