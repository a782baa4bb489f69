using System.Linq;
using System.Web;
using Oblelor;
using Oblelor.Controllers;
using Pos.Shared;

namespace WebSite
{
    /// <summary>What the session of the current request holds.</summary>
    public static class SessionVariable
    {
        private static HttpContext Context => HttpContext.Current;

        /// <summary>The visitor's cart: the session's, else the signed-in customer's waiting cart, else a new one not saved yet.</summary>
        public static InternetOrder CurrentOrder
        {
            get
            {
                var order = Context.Session["CurrentOrder"] as InternetOrder;
                if (order == null)
                {
                    order = (CurrentCustomerId == 0 ? null : InternetOrder.FindByCustomer(CurrentCustomerId, InternetOrderStatus.WaitingPayment).FirstOrDefault())
                        ?? new InternetOrder { IdCustomer = CurrentCustomerId };
                    Context.Session["CurrentOrder"] = order;
                }
                return order;
            }
            set => Context.Session["CurrentOrder"] = value;
        }

        public static int CurrentCustomerId
        {
            get => Context.Session["CurrentCustomerId"] as int? ?? 0;
            set => Context.Session["CurrentCustomerId"] = value;
        }

        /// <summary>The signed-in employee: the session's, or the one of the forms-authentication cookie.</summary>
        public static Employee CurrentEmployee
        {
            get => Context.Session?["CurrentEmployee"] as Employee ?? (Context.User as EmployeePrincipal)?.Employee;
            set => Context.Session["CurrentEmployee"] = value;
        }

        public static bool HasPermission(Permission permission) => CurrentEmployee?.HasPermission(permission) == true;

        /// <summary>Sends to the sign-in page an employee who lacks the permission, or anyone not signed in.</summary>
        public static void EnsurePermission(Permission permission)
        {
            if (!HasPermission(permission))
            {
                Context.Response.Redirect("/admin/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Context.Request.RawUrl));
            }
        }
    }
}
