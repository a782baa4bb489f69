using Oblelor;
using Oblelor.Api;
using Oblelor.Com;
using Oblelor.Controllers;
using Oblelor.Database;
using Oblelor.Models;
using Oblelor.Modules;
using Oblelor.Modules.Probance;
using Oblelor.Products;
using Oblelor.Rpc;
using Oblelor.Server;
using Oblelor.Shipping;
using Pos;
using Pos.Shared;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using System.Timers;
using Oblelor.Modules.Payment;
using System.Security.Cryptography.X509Certificates;
using Oblelor.Admin.Api;
using WebSocketSharp;

namespace WebSite
{
    public class Global : HttpApplication
    {
        public static string DownloadOblelorUrl => "https://downloads.example/InstallerOblelor" + Sql.DatabaseName + ".exe";
        private static System.Timers.Timer _checkWebSocket;

        protected void Application_Start(object sender, EventArgs e)
        {
            try
            {
                Log("Application_Start");

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                Util.LocalFolder = Util.NormalizedPath(AppDomain.CurrentDomain.BaseDirectory) + "App_Data\\";

                Log("Creating Settings");
                GlobalSettings.Default = Settings.Current;

                CreateDbInstance();

                Log("profotbuf pre-loading");
                ProtoBufUtil.Startup();

                Log("Preloading attrib");
                var Db = GlobalDb.DefaultNotNull;
                Db.Attributs.Find();
                Db.Categories.GetRoot();

                if (Settings.Current.Version > 451)
                {
                    Log("EnsureDefaultGroupExist");
                    Db.Groups.EnsureDefaultGroupExist();
                }

                if (Settings.Current.Version > 503)
                {
                    Db.Specifications.EnsureGiftCardExist(Db.Settings);
                }

                EmployeeController.DefaultDatabase = GlobalDb.DefaultNotNull.Employees;

                Log("default controller assigned");
                try
                {
                    Pos.Shared.Tax.AutoCreateTaxes();
                    Log("taxes ok");

                }
                catch (System.Exception ex)
                {
                    Log("ERROR in taxes " + ex.Message);
                }

                try
                {
                    Db.Categories.Find();
                    Log("category loaded");
                }
                catch (Exception)
                {
                }

                try
                {
                    if (Promotion.AutoCreateLiquidationPromotion())
                    {
                        Log("Promotion liquidation created");
                    }
                }
                catch (Exception)
                {
                }

                
                Sticker defaultSticker = Db.Stickers.CreateDefaultSticker();
                if (defaultSticker != null)
                {
                    Settings.Current.Update("IdStickerDefault", defaultSticker.Id.ToString());
                }
                else
                {
                    Sticker configuredSticker = Db.Stickers.Get(Settings.Current.IdStickerDefault);
                    if (configuredSticker == null)
                    {
                        Sticker s = Db.Stickers.Find().FirstOrDefault();
                        if (s != null)
                        {
                            Settings.Current.Update("IdStickerDefault", s.Id.ToString());
                        }
                    }
                }

                Db.QuickSelectPages.EnsureDefaultPageExist(CommunicationServer.Current);
                EnsureBaseProductCreated();

                if (Settings.Current.Version == 0)
                {
                    Settings.Current.Update("Version", Admin.Patch.LatestVersion.ToString());
                }

                Log("Code de taxes de base...");
                Pos.Shared.Tax.Cache(Transaction.DefautTax);
                Pos.Shared.Tax.Cache('Z');
                EnsureDefaultStoreExist(Db);

                if (!Util.ToBool(ConfigurationManager.AppSettings["DisableCommunicationServer"]))
                {
                    StartWebSocketAndTimer();
                }

                RegisterRoutes(RouteTable.Routes);
                SchedulerStartAndRegister(Db);
                RegisterModules();
            } 
            catch (Exception ex)
            {
                Log("ERROR: " + ex.Message);
                ExceptionLog.Log("global error in startup", ex, true);
            }
        }

        private void RegisterModules()
        {
            CallInterface<IOblelorModule>(delegate (IOblelorModule module)
            {
                module.Register();
            }, "Register modules");
        }

        private void CallInterface<T>(Action<T> func, string operation)
        {
            var iTypeSearch = typeof(T);
            foreach (var ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    var types = from p in ass.GetTypes()
                        where iTypeSearch.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract
                        select p;
                    foreach (var type in types)
                    {
                        try
                        {
                            var instance = (T) System.Activator.CreateInstance(type, Oblelor.GlobalDb.DefaultNotNull);
                            func(instance);
                            Log($"{operation} {type}");
                        }
                        catch (System.Exception ex)
                        {
                            Log($"{operation} [{ass.FullName}] [{iTypeSearch}] failed execute for type {type} " + ex.Message);
                            ExceptionLog.Log(type.ToString(), ex, true);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log($"{operation} [{ass.FullName}] [{iTypeSearch}] failed to enumerate types" + ex.Message);
                }
            }
        }

        private static void EnsureDefaultStoreExist(IDatabase Db)
        {
            if (Db.Stores.ActiveStores.Count == 0)
            {
                var store = new Store();
                store.Name = "Magasin";
                store.Enable = true;
                store.VisibleOnline = true;
                store.InventoryForShipping = true;
                store.InventoryForPickup = true;

                store.Save();
                Settings.Current.Update("DefaultStore", store.Id.ToString());
                Log("create default store");

                Settings.Current.IdStoreDefault = store.Id;
            }

            if (Settings.Current.IdStoreDefault == 0)
            {
                Settings.Current.IdStoreDefault = Db.Stores.ActiveStores.First().Id;
                Settings.Current.Update("DefaultStore", Settings.Current.IdStoreDefault.ToString());
            }

            var defaultStore = Db.Stores.Get(Settings.Current.IdStoreDefault);
            if (defaultStore == null)
            {
                Log($"error default store #{Settings.Current.IdStoreDefault} do not exist");
                return;
            }

            // vérifier le rabais client selon la province du store principal
            if (!string.IsNullOrWhiteSpace(defaultStore.Province))
            {
                Customer.DefaultProvinceCode = defaultStore.Province;
                Customer.DefaultProvince = null;
            }
        }

        private static void EnsureBaseProductCreated()
        {
            Log("Création des produits de base...");

            if (Sql.DbNullToInt(Sql.ExectScalar("select count(*) from products where code = 'CertificatCadeau'")) == 0)
            {
                var p = new Product
                        {
                            Code = "CertificatCadeau", TitleFr = "Carte Cadeau", TitleEn = "Gift Certificate", Price = 0,
                            Status = ProductStatus.Hidden, Type = ProductType.Service, NoDiscount = true, NoPoints = true, NoFreeShipping = true,
                            TaxCode = 'Z', IsTangible = false, ShippingCost = -1
                        };
                p.Save();
            }

            if (Sql.DbNullToInt(Sql.ExectScalar("select count(*) from products where code = 'DepotSecurite'")) == 0)
                new Product
                {
                    Code = "DepotSecurite", TitleFr = "Dépôt de sécurité", TitleEn = "Security Deposit", Price = 0,
                    Status = ProductStatus.Hidden, Type = ProductType.Service, NoDiscount = true, NoPoints = true, NoFreeShipping = true,
                    TaxCode = 'Z', IsTangible = false, NotDisplayWebSite = true
                }.Save();


            if (Sql.DbNullToInt(Sql.ExectScalar("select count(*) from products where code = 'Note'")) == 0)
                new Product
                {
                    Code = "Note", TitleFr = "Note", TitleEn = "Note", Price = 0,
                    Status = ProductStatus.Hidden, Type = ProductType.Service, NoDiscount = true, NoPoints = true, NoFreeShipping = true,
                    TaxCode = 'Z', IsTangible = false, NotDisplayWebSite = true
                }.Save();


            if (Sql.DbNullToInt(Sql.ExectScalar("select count(*) from products (nolock)")) <= 3)
            {
                new Product
                {
                    Code = "DiversTaxable", TitleFr = "Divers - taxable", TitleEn = "Various - taxable", Price = 0,
                    Status = ProductStatus.Hidden, Type = ProductType.Service,
                    TaxCode = Transaction.DefautTax, IsTangible = true, NotDisplayWebSite = true
                }.Save();
                new Product
                {
                    Code = "DiversSansTaxes", TitleFr = "Divers - non taxable", TitleEn = "Various - non-taxable",
                    Price = 0,
                    Status = ProductStatus.Hidden, Type = ProductType.Service,
                    TaxCode = 'Z', IsTangible = true, NotDisplayWebSite = true
                }.Save();
                new Product
                {
                    Code = "DiversTPSSeulement", TitleFr = "Divers - TPS seulement", TitleEn = "Various - GST only",
                    Price = 0,
                    Status = ProductStatus.Hidden, Type = ProductType.Service,
                    TaxCode = 'F', IsTangible = true, NotDisplayWebSite = true
                }.Save();
            }
        }

        private static void CreateDbInstance()
        {
            Log("Creating DB instance");
            try
            {
                GlobalDb.Default = new DatabaseSqlServer(CommunicationServer.Current, Settings.Current);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                Log(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log(ex.InnerException.Message);
                    Log(ex.InnerException.StackTrace);
                }
                throw;
            }
        }

        private static bool _firstRequest = true;

        private static void StartWebSocketAndTimer()
        {
            CommunicationServer.Current.Start();

            _checkWebSocket = new System.Timers.Timer();
            _checkWebSocket.Elapsed += TimerCheckWebsocketCallback;
#if DEBUG
            _checkWebSocket.Interval = 150000;
#else
            _checkWebSocket.Interval = 15000;
#endif
            _checkWebSocket.AutoReset = true;
            _checkWebSocket.Enabled = true;
        }

        private static void TimerCheckWebsocketCallback(object s, ElapsedEventArgs e)
        {
            try
            {
                CommunicationServer.Current.Start();
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("CheckTimer_Websocket", ex);
            }
        }


        private static void SchedulerStartAndRegister(IDatabase db)
        {
            try
            {
                new AbandonCartEmail(db.Scheduler);
                new SendMessageScheduled(db.Scheduler);
                new ProbanceScheduling(db.Scheduler, db.Settings);
                
                db.Scheduler.Start();
                Log("scheduler started");
            }
            catch (Exception e)
            {
                ExceptionLog.Log("Failed to launch the scheduler", e);
            }
        }

        private void RegisterRoutes(RouteCollection routes)
        {
            Log("Registering routes... ");
            routes.Add("customRouting", new RoutingOblelor());
            
            routes.Add("ProductImages", new RouteImages());

            var typeIAjaxHandler = typeof(IAjaxHandler);
            foreach (var ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    var requestHandlerTypes = from p in ass.GetTypes()
                        where typeIAjaxHandler.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract
                        select p;
                    foreach (var requestHandlerType in requestHandlerTypes)
                    {
                        try
                        {
                            routes.Add(CreateRoute(requestHandlerType));
                        }
                        catch (Exception e)
                        {
                            Log($"[{ass.FullName}] failed to register for type {requestHandlerType}" + e.Message);
                            ExceptionLog.Log($"Failed to register type {requestHandlerType}", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log($"[{ass.FullName}] failed to register route " + e.Message);
                    ExceptionLog.Log($"Failed to register assembly {ass}", e);
                }
            }

            routes.Add(new Route("ajax/loginStatus.axd", new ApiCartInfo()));
            routes.Add(new Route("admin/api/upload-image", new AdminUploadFileHandler()));

            if (Settings.Current.Version >= 215)
            {
                try
                {
                    Log("Generic pages... ");
                    var pages = GenericPage.FindAll();
                    foreach (var page in pages)
                    {
                        try
                        {
                            page.RegisterRoute();
                        }
                        catch (Exception e)
                        {
                            ExceptionLog.Log("Failed to bind a generic page", e);
                            Log("Failed to bind a generic page " + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionLog.Log("Failed to bind generic pages", e);
                    Log("Failed to bind generic pages " + e.Message);
                }
            }

            routes.MapPageRoute("Portfolio-fr", "fr/Portfolio/{idPortfolio}/{idProject}/{*queryvalues}",
                         "~/fr/Project.aspx", checkPhysicalUrlAccess: false);
            routes.MapPageRoute("Portfolio-en", "en/Portfolio/{idPortfolio}/{idProject}/{*queryvalues}",
                "~/en/Project.aspx", checkPhysicalUrlAccess: false);
        }

        private static Route CreateRoute(Type t)
        {
            var requestHandler = Activator.CreateInstance(t);
            var rpcType = typeof(IRpc);
            if (rpcType.IsAssignableFrom(t))
            {
                var rpcClass = requestHandler as IRpc;                
                rpcClass.Db = GlobalDb.DefaultNotNull;
            }

            var url = (requestHandler as IAjaxHandler).HandlerPath;
            url = url.TrimStart('/');
            return new Route(url, (IRouteHandler)requestHandler);
        }
        
        protected void Session_Start(object sender, EventArgs e)
        {
            if (Context.Request.Url.AbsolutePath.EndsWith("Patch.aspx", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            try
            {
                InternetOrder cart = null;

                // retourner une commande en attente si elle existe
                HttpCookie cookie = Request.Cookies["ido"];
                if (cookie != null)
                {
                    var idOrder = Util.StrToInt(cookie.Value, 0);
                    var removeCookie = false;

                    cart = InternetOrder.Select(idOrder);

                    if (cart == null)
                    {
                        removeCookie = true;
                    }
                    else
                    {
                        cart.Recalculate();

                        if (cart.Status == InternetOrderStatus.WaitingPayment)
                        {
                            // mettre à jour la commande à partir du cookie
                            SessionVariable.CurrentOrder = cart;
                            SessionVariable.CurrentCustomerId = cart.IdCustomer;
                        }
                        else
                        {
                            removeCookie = true;
                            SessionVariable.CurrentCustomerId = cart.IdCustomer;
                        }
                    }

                    if (removeCookie)
                    {
                        cookie.Expires = DateTime.Now.AddYears(-1);
                        cookie.SameSite = SameSiteMode.Strict;
                        Response.Cookies.Add(cookie);
                    }
                }

                // identifier le client à partir du cookie
                if (SessionVariable.CurrentCustomerId == 0)
                {
                    cookie = Request.Cookies["idc"];
                    if (cookie != null)
                    {
                        Customer c = GlobalDb.DefaultNotNull.Customers.Get(Util.StrToInt(cookie.Value, 0));
                        if (c != null)
                        {
                            SessionVariable.CurrentCustomerId = c.Id;
                            if (SessionVariable.CurrentOrder == null)
                            {
                                SessionVariable.CurrentOrder = cart = InternetOrder.FindByCustomer(c.Id, InternetOrderStatus.WaitingPayment).FirstOrDefault();
                            }
                        }
                        else
                        {
                            cookie.Expires = DateTime.Today.AddDays(-1);
                            Context.Response.Cookies.Add(cookie);
                        }
                    }
                }

                // certaines lignes de produits plus vendu, ne pas faire planter la page
                if (cart != null && cart.Status == InternetOrderStatus.WaitingPayment)
                {
                    cart.Lines.RemoveAll(l => l.Product == null);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Session_Start", ex);
            }
        }
        
        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            if (Request.Url.AbsolutePath == "/installer")
            {
                Response.Redirect(DownloadOblelorUrl);
                return;
            }

            try
            {

                if (Request.UserAgent != null)
                {
                    if (Request.UserAgent.Contains("/zh_CN") ||
                        Request.UserAgent.Contains("MicroMessenger") ||
                        Request.UserAgent.Contains("Mb2345Browser") ||
                        Request.UserAgent.Contains("LieBaoFast") ||
                        Request.UserAgent.Contains("UCBrowser"))
                    {
                        LogFile.Log("blocked", $"{Request.Url} {Environment.NewLine} {Request.UserAgent} {Request.UserHostAddress}");
                        Response.Write("STOP crawling my site");
                        Response.StatusCode = (int) System.Net.HttpStatusCode.Forbidden;
                        Response.End();
                        return;
                    }
                }

                TrackLanguage();

                // website url manquant
                if (string.IsNullOrWhiteSpace(Settings.Current.WebSite) && _firstRequest)
                {
                    try
                    {
                        // débugage possible : https ne fonctionnera pas en local

                        var website = string.Format(HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority);
                        Settings.Current.Update("WebSite", website);
                    }
                    catch (Exception)
                    {
                    }

                    _firstRequest = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error in Application_BeginRequest", ex);
            }
        }

        private void TrackLanguage()
        {
            var chunks = Request.Url.AbsolutePath.Split('/');
            string lang = null;

            if (chunks.Length > 1)
            {
                var code = chunks[1].ToLower();
                if (code.Length == 2)
                {
                    if (Translation.IsEnglish(code))
                    {
                        lang = "en";
                    }
                    else if (code == "fr")
                    {
                        lang = "fr";
                    }
                }
            }

            var cookieLang = Request.Cookies["lang"]?.Value;
            
            if (lang == "en")
            {
                if (lang != cookieLang)
                {
                    Response.Cookies.Add(new HttpCookie("lang", "en")
                                         {
                                             SameSite = SameSiteMode.Strict, Expires = DateTime.Today.AddYears(5)
                                         });
                }
            }
            else if (lang == "fr")
            {
                if (lang != cookieLang)
                {
                    Response.Cookies.Add(new HttpCookie("lang", "fr")
                                         {
                                             SameSite = SameSiteMode.Strict, Expires = DateTime.Today.AddYears(5)
                                         });
                }
            }
            else if (cookieLang != null && cookieLang.Length == 2)
            {
                lang = cookieLang;
            }

            if (lang == null)
            {
                if (Request.UserLanguages != null)
                {
                    foreach (var userLang in Request.UserLanguages)
                    {
                        if (userLang.Contains("en"))
                        {
                            lang = "en";
                            break;
                        }
                        else if (userLang.Contains("fr"))
                        {
                            lang = "fr";
                            break;
                        }
                    }
                }

                if (lang == null)
                {
                    lang = "fr";
                }
            }

            if (lang == "en")
            {
                if (!Directory.Exists(Server.MapPath("/en")))
                {
                    lang = "fr";
                }
            }
            else if (lang == "fr")
            {
                if (!Directory.Exists(Server.MapPath("/fr")))
                {
                    lang = "en";
                }
            }

            Translation.Lang = lang;
        }

        private void Application_AcquireRequestState(object sender, EventArgs e)
        {            
            CheckReferrer();
        }

        private void CheckReferrer()
        {
            if (HttpContext.Current.Session == null)
            {
                return;
            }

            string refQuery = Request.QueryString["ref"];

            try
            {
                // données référencement
                if (!string.IsNullOrWhiteSpace(refQuery))
                {
                    var referrer = Referrer.Select(refQuery);
                    if (referrer != null)
                    {
                        if (Settings.Current.RefDisplayWelcome)
                        {
                            var wel = UserMessage.AddMessage(MsgCategory.Notification, string.Format(Translation.GetText("ReferenceWelcome"), referrer.Name));
                            if (wel != null)
                            {
                                wel.MsgId = "refWelcome";
                            }
                        }

                        // ne modifier le référencement du panier que la p1ère fois
                        if (SessionVariable.CurrentOrder.IdReferrer == 0)
                        {
                            SessionVariable.CurrentOrder.IdReferrer = referrer.Id;
                            SessionVariable.CurrentOrder.Save("refereal: " + refQuery);
                        }

                        ReferrerAction.Log(Request, referrer.Id, ReferrerActionType.Visit);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Failed to track referrer: " + refQuery, ex);
            }
        }

        private void PermanentRedirection()
        {
            try
            {
                var localPath = Request.Url.LocalPath;
                // empêcher crash website sur certains bots
                if (localPath.Contains(Path.GetInvalidPathChars()))
                {
                    return;
                }

                if (localPath.Length > 200)
                {
                    localPath = localPath.Substring(0, 200);
                }

                var absolutePath = Request.Url.PathAndQuery;

                if (Settings.Current.DisableWebSite)
                {
                    if (absolutePath.StartsWith("/fr/", StringComparison.InvariantCultureIgnoreCase) || absolutePath.StartsWith("/en/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Response.Redirect("/");
                    }

                    if (absolutePath.StartsWith("/robots.txt", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Response.Write("User-agent: *\r\nDisallow: /\r\nAllow: /$");
                        Response.End();
                    }
                }

                var absoluteFilePath = Server.MapPath(localPath);
                // Use Request.Url.LocalPath to ignore QueryString
                if (System.IO.File.Exists(absoluteFilePath))
                {
                    return;
                }

                foreach (var redirect in CustomRedirect.AllCache())
                {
                    if (absolutePath.StartsWith(redirect.Prefix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Response.AddHeader("X-Oblelor-Redirect", "Custom redirection #" + redirect.Prefix);
                        Response.RedirectPermanent(redirect.Redirect);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.StartsWith("Failed to map the path"))
                {
                    return;
                }
                ExceptionLog.Log("CustomRedirection", ex);
            }
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Indicates that a new user is authorized to login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_PostAuthorizeRequest(Object sender, EventArgs e)
        {
            // Fetch roles of authenticated user from your database
            // and attach to current security context (principal)
            if (Request.IsAuthenticated && HttpContext.Current.User != null)
            {
                var employee = new EmployeeController().Cache(HttpContext.Current.User.Identity.Name);
                if (employee == null)
                {
                    throw new OblelorException("Employee '" + HttpContext.Current.User.Identity.Name + "' not found");
                }
                HttpContext.Current.User = new EmployeePrincipal(employee);
            }

            PermanentRedirection();
        }

        /// <summary>
        /// Occurs when an uncaught exception is thrown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_Error(Object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError().GetBaseException();

            // show custom error pages
            var httpex = exc as HttpException;
            string message = exc.Message;
            if (httpex != null)
            {
                try
                {
                    var httpCode = httpex.GetHttpCode();
                    message = $"#{httpCode} {message}";
                    if (httpCode == 404 || httpCode == 400)
                    {
                        Server.ClearError();
                        Server.Transfer("/ErrorPages/404.aspx");
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }

            ExceptionLog.Log("Global error", exc);
            HttpContext.Current.Response.AddHeader("Exception", message);
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Log("Application_End. Stop websocket");
            CommunicationServer.Current.Stop();
        }

        private static void Log(string msg)
        {
            LogFile.Log("startup", msg);
        }
    }
}
