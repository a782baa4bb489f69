/*
 * Serves admin requests about one stored communication chosen by the id query value, with action
 * picking the operation. Get actions write the French or English HTML or title as plain text. Set
 * actions take the title from the query and the HTML from the request body, then save. Other
 * actions switch the enabled flag, find a customer or supplier id by email, or send a test
 * message.
 */
using Oblelor;
using Oblelor.Database;
using Pos.Shared;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace WebSite.Admin
{
    public class AjaxCommunication : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string job = context.Request.QueryString["action"];
            // The communication is loaded for every action, including the lookups that only need
            // the id.
            CommunicationType id = (CommunicationType)context.Request.QueryString["id"].StrToInt();
            Communication com = Communication.Select(id);

            IDatabase db = GlobalDb.DefaultNotNull;
            switch (job)
            {
                case "getfr":
                    context.Response.Write(com.HtmlFr);
                    break;
                case "getTitlefr":
                    context.Response.Write(com.TitleFr);
                    break;
                case "setfr":
                    // Only the title is URL-decoded; the HTML body is read raw from the request
                    // stream.
                    com.TitleFr = HttpUtility.UrlDecode(context.Request.QueryString["title"]);
                    com.HtmlFr = new StreamReader(context.Request.InputStream).ReadToEnd();
                    com.Save();
                    break;
                case "geten":
                    context.Response.Write(com.HtmlEn);
                    break;
                case "getTitleen":
                    context.Response.Write(com.TitleEn);
                    break;
                case "seten":
                    com.TitleEn = HttpUtility.UrlDecode(context.Request.QueryString["title"]);
                    com.HtmlEn = new StreamReader(context.Request.InputStream).ReadToEnd();
                    com.Save();
                    break;
                case "enable":
                    com.Enable = context.Request.QueryString["enable"].StrToBool();
                    com.Save();
                    break;
                case "getUserId":
                    string email = context.Request.QueryString["value"];
                    // For supplier orders the email is searched among categories, and 0 is written
                    // when nothing matches.
                    if (id == CommunicationType.SupplierCommand)
                        context.Response.Write(db.Categories.FindByEmail(email).FirstOrDefault()?.Id ?? 0);
                    else
                        context.Response.Write(db.Customers.GetByEmail(email)?.Id ?? 0);
                    break;
                case "sendEmail":
                    if (id == CommunicationType.SupplierCommand)
                    {
                        int idSupplier = context.Request.QueryString["idSupplier"].StrToInt();
                        Category supplier = db.Categories.Get(idSupplier);
                        if(supplier == null)
                        {
                            context.Response.Write("Fournisseur non trouvé. Créer le fournisseur ou associer son courriel.");
                            return;
                        }
                        com.SendSupplier(supplier, false);
                    }
                    else
                    {


                        string value = context.Request.QueryString["value"];
                        Customer customer = db.Customers.GetByEmail(value);
                        if (customer == null)
                        {
                            context.Response.Write("Aucun client dans Oblelor n'a le courriel " + value + ". Créer le client avant de faire le test.");
                            return;
                        }
                        // The language from the query replaces the loaded customer's language for
                        // this send only; the customer is not saved.
                        customer.Lang = context.Request.QueryString["lang"];

                        // Fixed sample values fill the message's placeholders for the test.
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        values.Add("amount", "100");
                        values.Add("barcode", "1234567890");
                        values.Add("from", "Bob");
                        values.Add("message", "Merci");
                        string error;
                        SendMailStatus status = com.Send(customer, values, out error);
                        // Nothing is written on success, so an empty response means the message
                        // was sent.
                        if (status != SendMailStatus.Sent)
                            context.Response.Write("Error " + error + " lors de l'envoi du courriel. " + customer.Email);
                    }
                    break;
            }
        }

        /// <summary>
        /// False makes the runtime create a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
