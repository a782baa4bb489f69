/*
 * Wraps the MailChimp REST calls for the configured list. Call sends each request with basic
 * authentication and a JSON body. The public methods build their paths from the list id and parse
 * the replies into typed objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos.Shared;

namespace Oblelor.Modules.MailChimp
{
    /// <summary>The calls to the MailChimp API 3.0 for the chosen list, authenticated with the API key.</summary>
    public class MailChimpApi
    {
        private readonly MailChimpSetting _setting;

        public MailChimpApi(MailChimpSetting setting)
        {
            _setting = setting;
        }

        private string Call(string path, string method = "GET", object body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The API key goes as the password of basic authentication.
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("oblelor:" + _setting.MailChimpApiKey));
                var url = _setting.ApiUrl.TrimEnd('/') + "/" + path;
                if (body == null)
                    return client.DownloadString(url);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Null fields are left out of the JSON, so a customer with no birthday sends no
                // BIRTHDAY field.
                return client.UploadString(url, method, JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            }
        }

        public List<MailChimpList> GetLists() =>
            JObject.Parse(Call("lists?count=1000"))["lists"].ToObject<List<MailChimpList>>();

        /// <summary>The members of the chosen list, of that status (all when none).</summary>
        public List<MailChimpMember> GetMembers(string status = null)
        {
            var members = new List<MailChimpMember>();
            while (true)
            {
                // Pages of up to 1000 members are fetched at an offset equal to the members read
                // so far, so 2500 members take pages at offsets 0, 1000 and 2000.
                var page = JObject.Parse(Call($"lists/{_setting.MailChimpList}/members?count=1000&offset={members.Count}" + (status == null ? "" : "&status=" + status)))["members"].ToObject<List<MailChimpMember>>();
                members.AddRange(page);
                // A short page ends the loop, so a list of exactly 1000 members costs one more
                // request that returns none.
                if (page.Count < 1000)
                    return members;
            }
        }

        /// <summary>Adds the customer to the chosen list as subscribed, or updates the member's name and birthday.</summary>
        public void SyncToMailChimp(Customer customer)
        {
            // A PUT on the member's hash creates or updates the member, and status_if_new applies
            // only to a new one. The birthday goes as MM/dd, and DateTime.MinValue is sent as
            // none.
            Call($"lists/{_setting.MailChimpList}/members/{SubscriberHash(customer.Email)}", "PUT", new MailChimpMember
            {
                email_address = customer.Email,
                status_if_new = "subscribed",
                merge_fields = new MailChimpMergeFields
                {
                    FNAME = customer.FirstName,
                    LNAME = customer.LastName,
                    BIRTHDAY = customer.BirthDay == DateTime.MinValue ? null : customer.BirthDay.ToString("MM/dd", CultureInfo.InvariantCulture),
                },
            });
        }

        /// <summary>MailChimp's id of a member: the MD5 of the lower-case e-mail.</summary>
        public static string SubscriberHash(string email)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant())).Select(b => b.ToString("x2")));
        }
    }
}
