/*
 * Replaces a piece of text in the French and/or English titles of every product, as chosen by two
 * check boxes, and reports how many products were saved.
 */
namespace WebSite.Admin.onetime
{
	using Pos.Shared;
	using System;
	using System.Text.RegularExpressions;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	public class RemplacerTitreProduit : Page
	{
		protected TextBox txtReplaceFrom;
		protected TextBox txtReplaceBy;
		protected CheckBox chkFr;
		protected CheckBox chkEn;
		protected Button cmdReplace;

		protected void Page_Load(object sender, EventArgs e)
		{
		}

		protected void cmdReplace_Click(object sender, EventArgs e)
		{
			// Blank search text reports a message and changes nothing.
			if (string.IsNullOrWhiteSpace(this.txtReplaceFrom.Text))
			{
				UserMessage.AddMessage(MsgCategory.INVALID, "Pas de texte qui sera remplacé");
			}
			else
			{
				int replacedCount = 0;
				// A product changed in both titles is saved once and counted once.
				foreach (Product product in Product.FindAll(false))
				{
					bool changed = false;
					if (this.chkFr.Checked && (product.TitleFr != null) && product.TitleFr.Contains(this.txtReplaceFrom.Text))
					{
						// Contains is case-sensitive, but the replace is a case-insensitive regex
						// of the escaped search text, so only titles holding the exact casing are
						// touched.
						product.TitleFr = Regex.Replace(product.TitleFr, Regex.Escape(this.txtReplaceFrom.Text), this.txtReplaceBy.Text, RegexOptions.IgnoreCase);
						changed = true;
					}
					if (this.chkEn.Checked && (product.TitleEn != null) && product.TitleEn.Contains(this.txtReplaceFrom.Text))
					{
						// The replacement text is used as a regex replacement pattern, so "$"
						// sequences in it act as substitutions; Escape makes only the search text
						// literal.
						product.TitleEn = Regex.Replace(product.TitleEn, Regex.Escape(this.txtReplaceFrom.Text), this.txtReplaceBy.Text, RegexOptions.IgnoreCase);
						changed = true;
					}
					if (changed)
					{
						product.Save();
						replacedCount++;
					}
				}
				UserMessage.AddMessage(MsgCategory.INFORMATION, string.Format("Remplacement effectué sur {0} produits", replacedCount));
			}
		}
	}
}
