/*
 * Reinitializes scanned gift cards, and asks for a second scan before it wipes a card that still
 * has a balance. The handler checks the number format and reads the card info. A card with no info
 * is reported as already empty, and a zero-balance card is reinitialized at once. Otherwise the
 * number waits in session until the same number is scanned again. Exceptions become error
 * messages.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Pos.Shared;

namespace WebSite.Admin
{
	public class GiftReinitialize : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox txtCardNumber;
		
		protected void Page_Load(object sender, EventArgs e)
		{
			SessionVariable.EnsurePermission(Permission.GiftReinitialize);
			
			var delete = Request.QueryString["delete"];
		}
		
		protected void txtCardNumber_TextChanged(object sender, EventArgs e)
		{
			try
			{
				var number = txtCardNumber.Text.Trim();
				if (!UtilGift.IsGiftCard(number))
				{
					UserMessage.AddMessage(MsgCategory.Error, "Le Numéro qui ne correspond pas au format d'un numéro de carte cadeau. Vérifier les chiffres");
					return;
				}
				
				var giftInfo = GiftTransaction.GetGiftCardInfo(number);
				// The box is cleared before the outcome is known, so the next scan starts from an
				// empty field.
				txtCardNumber.Text = null;
				if (giftInfo == null)
				{
					UserMessage.AddMessage(MsgCategory.Success, String.Format("La carte cadeau {0} est déjà vide", number));
					return;
				}
				if (giftInfo.Balance == 0)
				{
					InitCard(number);
				}
				else
				{
					// The pending card is kept in session under this page's type name; scanning a
					// different card replaces it, and that card then needs its own second scan.
					var currentCard = (string)Session[GetType().ToString()];
					if (currentCard == number)
					{
						InitCard(number);
					}
					else
					{
						UserMessage.AddMessage(MsgCategory.Warning, "Scanner de nouveau la carte pour confirmer sa ré-initialisation", String.Format("La carte cadeau {0} n'est pas vide", number));
						Session[GetType().ToString()] = number;
					}
				}
			}
			catch (Exception ex)
			{
				UserMessage.AddMessage(MsgCategory.Error, ex.Message, "Error de réinitialisation");
			}
		}

		private static void InitCard(string number)
		{
			GiftTransaction.ReInitialise(number);
			UserMessage.AddMessage(MsgCategory.Info, String.Format("La carte cadeau {0} a été ré-initialisé", number));
		}
	}
}
