using System;
using System.Linq;
using System.Web;
using Oblelor;
using Oblelor.Controllers;
using Oblelor.Security;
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

        /// <summary>The order completed last in this session, for the confirmation page.</summary>
        public static InternetOrder LastCompletedOrder
        {
            get => Context.Session["LastCompletedOrder"] as InternetOrder;
            set => Context.Session["LastCompletedOrder"] = value;
        }

        public static int CurrentCustomerId
        {
            get => Context.Session["CurrentCustomerId"] as int? ?? 0;
            set => Context.Session["CurrentCustomerId"] = value;
        }

        /// <summary>The products the signed-in customer wishes; null for none.</summary>
        public static System.Collections.Generic.Dictionary<int, DateTime> CurrentWishlist => CurrentCustomer?.Wishlist;

        public static Customer CurrentCustomer => CurrentCustomerId == 0 ? null : GlobalDb.DefaultNotNull.Customers.Get(CurrentCustomerId);

        /// <summary>The customer signed in with a password in this session.</summary>
        public static bool IsLogged
        {
            get => Context.Session["IsLogged"] as bool? ?? false;
            set => Context.Session["IsLogged"] = value;
        }

        /// <summary>The customer's address may be shown (signed in, or given in this session).</summary>
        public static bool CanDisplayPersonalInfo
        {
            get => IsLogged || (Context.Session["CanDisplayPersonalInfo"] as bool? ?? false);
            set => Context.Session["CanDisplayPersonalInfo"] = value;
        }

        public static string LastCategoryVisited
        {
            get => Context.Session["LastCategoryVisited"] as string;
            set => Context.Session["LastCategoryVisited"] = value;
        }

        public static string LastPageVisited
        {
            get => Context.Session["LastPageVisited"] as string ?? "/" + Translation.Lang + "/";
            set => Context.Session["LastPageVisited"] = value;
        }

        /// <summary>The signed-in employee: the session's, or the one of the forms-authentication cookie.</summary>
        public static Employee CurrentEmployee
        {
            get => Context.Session?["CurrentEmployee"] as Employee ?? (Context.User as EmployeePrincipal)?.Employee;
            set => Context.Session["CurrentEmployee"] = value;
        }

        public static bool HasPermission(Permission permission) => CurrentEmployee?.HasPermission(permission) == true;

        /// <summary>The signed-in employee sees every store's data.</summary>
        public static bool HasAccessToAllStores => CurrentEmployee?.HasAccessToAllStores == true;

        /// <summary>The signed-in employee sees that employee: he sees every store, or one of the employee's stores.</summary>
        public static bool CanViewEmployee(Employee employee) =>
            CurrentEmployee != null && (CurrentEmployee.HasAccessToAllStores || employee.IdStores?.Any(CurrentEmployee.HasAccessToStore) == true);

        /// <summary>The signed-in employee sees the store's data; store 0 (all stores) only with access to all of them.</summary>
        public static bool HasAccess(int idStore) => CurrentEmployee?.HasAccessToStore(idStore) == true;

        /// <summary>Sends to the sign-in page an employee who lacks the permission, or anyone not signed in.</summary>
        public static void EnsurePermission(Permission permission)
        {
            if (!HasPermission(permission))
            {
                Context.Response.Redirect("/admin/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Context.Request.RawUrl));
            }
        }

        /// <summary>Signed in with a back-door password: the built-in administrator.</summary>
        public static void LogAsAdmin() => CurrentEmployee = Employee.Admin;

        /// <summary>
        /// Signs the customer in, keeps the cart of this session as theirs, remembers them in the
        /// cookie "idc", and goes back to the last page visited. A wrong e-mail or password throws
        /// with the message to show.
        /// </summary>
        public static void Login(string email, string password)
        {
            var customer = GlobalDb.DefaultNotNull.Customers.GetByEmail(email);
            // A customer imported with a salt (CubeCart) keeps that shop's hash: MD5 of the salt's MD5 and the password's MD5.
            if (customer == null || string.IsNullOrEmpty(customer.Password) || customer.Password != UtilCrypto.ComputeMd5(password)
                && (string.IsNullOrEmpty(customer.Salt) || customer.Password != UtilCrypto.ComputeMd5(UtilCrypto.ComputeMd5(customer.Salt) + UtilCrypto.ComputeMd5(password))))
            {
                throw new OblelorException(Translation.GetText("LogginFailed"));
            }
            if (customer.Disabled)
            {
                throw new OblelorException(Translation.GetText("AccountDisabled"));
            }
            Login(customer);
            Context.Response.Redirect(LastPageVisited);
        }

        /// <summary>Signs the customer in (a new account, signed in at once): keeps the cart of this session as theirs and remembers them in the cookie "idc".</summary>
        public static void Login(Customer customer)
        {
            customer.LastLogIn = DateTime.Now;
            customer.Save();
            var cart = Context.Session["CurrentOrder"] as InternetOrder;
            CurrentCustomerId = customer.Id;
            IsLogged = true;
            if (cart != null && cart.IdCustomer == 0 && cart.Lines.Any())
            {
                cart.IdCustomer = customer.Id;
                cart.Save("login");
            }
            else
            {
                Context.Session.Remove("CurrentOrder");
            }
            Context.Response.Cookies.Add(new HttpCookie("idc", customer.Id.ToString()) { Expires = DateTime.Today.AddYears(1), HttpOnly = true });
        }

        /// <summary>Forgets the customer and the employee of this session, and the cookies that name them.</summary>
        public static void LogOut()
        {
            Context.Session.Clear();
            foreach (var name in new[] { "idc", "ido" })
            {
                Context.Response.Cookies.Add(new HttpCookie(name, "") { Expires = DateTime.Today.AddYears(-1) });
            }
        }
    }
}
