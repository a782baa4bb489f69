/*
 * Builds a schema.org BreadcrumbList and renders it as an application/ld+json script element. The
 * given links come first, in order, and the page's own path comes last. Item positions count from
 * 1 in the order they are added.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WebSite.Models.LdJson
{
    /// <summary>schema.org BreadcrumbList, for search engines: the links, then the page itself (its path and title).</summary>
    public class Breadcrumb
    {
        /// <summary>
        /// A null list counts as no links. Each link is resolved against the request URL, so
        /// relative paths become absolute. When path is null, the page itself adds no item.
        /// </summary>
        public Breadcrumb(List<ac<string, string>> links, Uri requestUrl, string path, string title)
        {
            foreach (var link in links ?? new List<ac<string, string>>())
            {
                Add(new Uri(requestUrl, link.a), link.c);
            }
            if (path != null)
            {
                Add(new Uri(requestUrl, path), title);
            }
        }

        private void Add(Uri url, string name) =>
            itemListElement.Add(new ListItem { position = itemListElement.Count + 1, name = name, item = url.AbsoluteUri });

        [JsonProperty("@context")]
        public string context = "https://schema.org";
        [JsonProperty("@type")]
        public string type = "BreadcrumbList";
        public List<ListItem> itemListElement = new List<ListItem>();

        /// <summary>The script element holding it; null when it has no item.</summary>
        public string GetJavascript() =>
            itemListElement.Count == 0 ? null : "<script type=\"application/ld+json\">" + JsonConvert.SerializeObject(this) + "</script>";

        public class ListItem
        {
            [JsonProperty("@type")]
            public string type = "ListItem";
            public int position;
            public string name;
            public string item;
        }
    }
}
