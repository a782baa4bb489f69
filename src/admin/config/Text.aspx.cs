/*
 * Administers custom texts. The page lists every user-editable dictionary entry with its current
 * override, plus extra custom entries kept in a third store. The save endpoint writes one edited
 * entry back to the store that entry belongs to. The three override stores are selected only by
 * the arguments given to LoadFromSetting. After each save the translation cache is flushed so that
 * later lookups rebuild it.
 */
using Oblelor.Admin.Models;
using Oblelor.Api;
using Pos.Shared;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace WebSite.Admin.config
{
    public class Text : AdminPage
    {
        /// <summary>
        /// This shape is shared by the page, which serializes it to _entries, and by the save
        /// endpoint, which deserializes it from the request body. Field names must therefore stay
        /// in step with the client script.
        /// </summary>
        public class Entry
        {
            public string Code;
            public string Module;
            public bool ForOblelor;
            public bool IsHtml;
            public bool IsMultiline;
            public bool IsDeleted;
            public bool P;
            public Bilingual Text;
            public Bilingual OriginalText;
            public string Description;
        }

        protected void Page_Load(object sender, System.EventArgs eventargs)
        {
            EnsurePermission(Permission.UpdateTexts);

            var lst = new List<Entry>();

            // Liste de toutes les clés pouvant être traduits
            var dico = TranslationDictionnary.Load();

            // Liste des clés personnalisées
            var custom = CustomTexts.LoadFromSetting(true);
            var customOblelor = CustomTexts.LoadFromSetting();

            foreach (var item in dico.Entries.Where(e => e.CanBeEditByUser))
            {
                var entry = new Entry();
                entry.Module = item.Module;
                entry.Code = item.Code;
                entry.ForOblelor = item.ForOblelor;
                entry.IsHtml = item.IsHtml;
                entry.IsMultiline = item.IsMultiline;
                entry.OriginalText = item.Text;
                entry.Description = item.Description.Text;

                // The store loaded with true takes precedence. Only when it has no text for the
                // code does the entry show the text from the parameterless store.
                entry.Text = custom.Get(entry.Code);
                if (entry.Text.IsEmpty)
                    entry.Text = customOblelor.Get(entry.Code);
                lst.Add(entry);
            }

            // Les clés custom ajouter pas Probance
            {
                var customProbance = CustomTexts.LoadFromSetting(true, true);
                if (customProbance != null && customProbance.Entries != null)
                {
                    foreach (var item in customProbance.Entries)
                    {
                        // These entries have no dictionary counterpart, so only Code, Text and
                        // Module are filled. P is set so that a save routes them back to this same
                        // store.
                        lst.Add(new Entry() { Code = item.Key, Text = item.Value, Module = Settings.Name, P = true });
                    }
                }
            }

            Pos.Shared.UtilWeb.RegisterJavascriptVariable(this, "_entries", lst);
        }
    }

    public class AdminApiDictionaryCustomSave : ApiBaseJson
    {
        public override string HandlerPath
        {
            get
            {
                return "/admin/api/dictionary/custom/save";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            string jsonText;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                jsonText = reader.ReadToEnd();
            }
            var mod = Newtonsoft.Json.JsonConvert.DeserializeObject<Text.Entry>(jsonText);
            if ( mod == null)
            {
                // An empty body or the literal null deserializes to null and is answered with the
                // raw text. Malformed JSON makes the deserializer throw instead.
                return "json invalid: " + jsonText;
            }

            // Garde les traduction dans un custom différent selon qui viens les modifier
            // de telle sorte que le dico de Oblelor puisse être upgrader sans perdre la customisation
            CustomTexts custom;
            // P is tested first and selects the (true, true) store, so an entry flagged this way
            // is never saved to the other stores, even when ForOblelor is also set.
            if (mod.P)
            {
                custom = CustomTexts.LoadFromSetting(true, true);
            }
            else if (mod.ForOblelor)
            {
                custom = CustomTexts.LoadFromSetting();
            }
            else
            {
                custom = CustomTexts.LoadFromSetting(true);
            }

            // Ajout ou modification
            if (mod.IsDeleted || mod.Text.IsEmpty)
            {
                // Clearing the text removes the override instead of storing an empty one, which
                // lets the page's fallback to the other store apply again.
                custom.Remove(mod.Code);
            }
            else
            {
                custom.Add(mod.Code, mod.Text);
            }

            // Sauvegarde
            custom.SaveToSetting();

            // Force la reconstruction du cache
            Translation.FlushCache();

            return true;
        }

        public AdminApiDictionaryCustomSave() : base(true)
        {
        }
    }
}
