/*
 * Drives the public storefront through the Site helper. Each test writes rows whose data column
 * holds JSON, requests a page and checks the HTML it returns. The unsubscribe test also reads the
 * rows back to see what the page changed. Random suffixes on paths and e-mails keep reruns against
 * the same database from matching rows left by earlier runs.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using Xunit;

namespace WebSite.Tests
{
    /// <summary>The CMS pages, the portfolio projects and the newsletter unsubscribe of the public site.</summary>
    public class StorefrontPagesTests
    {
        /// <summary>
        /// Reads a row's data column, which stores the JSON as UTF-8 bytes, so assertions can
        /// search the saved JSON as plain text. Only the id is a parameter; the table name is
        /// spliced into the query text.
        /// </summary>
        private static string Data(string table, int id) =>
            Encoding.UTF8.GetString((byte[])Site.Scalar($"select data from {table} where id = @id", new SqlParameter("@id", id)));

        [Fact]
        public void GenericPageOpensAtItsPathFromTheNextStartAndAnUnknownOneIsNotFound()
        {
            // Eight random hex digits give this run its own page path.
            var path = "page-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Site.Insert("GenericPages", "{\"Path\":{\"Fr\":\"" + path + "\"},\"Title\":{\"Fr\":\"Nos services\"},\"Content\":{\"Fr\":\"<p>Écrivez-nous [[formulaire-contact]]</p>\"},"
                + "\"MetaDescription\":{\"Fr\":\"Ce que nous faisons\"},\"MetaKeywords\":{},\"Visible\":true}");
            // The test's name says a generic page opens only from the next start, so the site is
            // restarted after the insert and before the page is requested.
            Site.Restart();

            var response = Site.Get("/" + path);
            var html = Site.Text(response);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Matches("<title>\\s*Nos services\\s*</title>", html);
            Assert.Contains("<meta name=\"description\" content=\"Ce que nous faisons\" />", html);
            // The contact-form marker stays in the content exactly as written, and the next assert
            // shows the page also loads the component script named after that marker.
            Assert.Contains("<p>Écrivez-nous [[formulaire-contact]]</p>", html);
            Assert.Contains("/js/components/formulaire-contact.js", html);

            // Asking for the page file directly, with no page path behind it, gives 404 rather
            // than an empty page.
            Assert.Equal(HttpStatusCode.NotFound, Site.Get("/fr/generic.aspx").StatusCode);
        }

        [Fact]
        public void PortfolioProjectIsShownWithThePreviousAndNextAroundTheList()
        {
            // The portfolio is stored as one row whose Projects array the URL indexes from 0.
            var id = Site.Insert("Portfolios", "{\"Projects\":[{\"Title\":{\"Fr\":\"Cuisine\"}},{\"Title\":{\"Fr\":\"Salon bleu\"}},{\"Title\":{\"Fr\":\"Patio\"}}]}");

            var html = Site.Text(Site.Get($"/fr/Portfolio/{id}/0/"));

            // Project 0 is the first. Its previous link wraps around to the last one (index 2,
            // Patio) and its next link is index 1. Each link ends in a slug of the lowercased
            // title with dashes for spaces, so "Salon bleu" gives salon-bleu.
            Assert.Contains("var _project = {\"Title\":{\"Fr\":\"Cuisine\"", html);
            Assert.Contains($"var _projectPrevious = {{\"a\":\"/fr/Portfolio/{id}/2/patio\",\"c\":\"Patio\"}}", html);
            Assert.Contains($"var _projectNext = {{\"a\":\"/fr/Portfolio/{id}/1/salon-bleu\",\"c\":\"Salon bleu\"}}", html);
        }

        [Fact]
        public void UnsubscribeTurnsTheNewsletterOffOnceAndSaysSoAfter()
        {
            var email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            var idCustomer = Site.Insert("customer", "{\"Email\":\"" + email + "\",\"FirstName\":\"Luc\",\"LastName\":\"Roy\",\"Newsletter\":true}");
            var guid = Guid.NewGuid();
            Site.Scalar("insert into CampaignRecipients (IdUnique, IdUser, Email) values (@g, @u, @e)",
                new SqlParameter("@g", guid), new SqlParameter("@u", idCustomer), new SqlParameter("@e", email));

            // The unsubscribe link identifies the campaign recipient by its IdUnique GUID.
            var html = Site.Text(Site.Get("/Unsubscribe.aspx?id=" + guid));

            Assert.Contains("Vous êtes maintenant désabonné", html);
            Assert.Contains("Luc Roy", html);
            // Data returns the stored JSON, so the flag is checked by its serialized text.
            Assert.Contains("\"Newsletter\":false", Data("customer", idCustomer));
            Assert.True((bool)Site.Scalar("select UnsubscribeByUser from CampaignRecipients where IdUnique = @g", new SqlParameter("@g", guid)));

            // A second visit with the same GUID finds the newsletter already off and says so. An
            // unknown GUID produces neither message.
            Assert.Contains("Vous n'étiez pas abonné", Site.Text(Site.Get("/Unsubscribe.aspx?id=" + guid)));
            var unknown = Site.Text(Site.Get("/Unsubscribe.aspx?id=" + Guid.NewGuid()));
            Assert.DoesNotContain("désabonné", unknown);
            Assert.DoesNotContain("n'étiez pas", unknown);
        }
    }
}
