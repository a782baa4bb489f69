/*
 * Loads the French and English label of each payment method, and the set of methods counted in
 * cash counting, into text boxes and checkboxes, then writes edits back. Page_Load checks the
 * permission and fills the controls only on first load. On a postback, Save_Click merges the
 * edited labels into the stored custom texts and replaces the PaymentsCounting setting with a JSON
 * array of the checked methods. Bind and Save_Click must map the same controls to the same
 * PaymentMethod values, or a label typed in one box would be saved under another method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pos.Shared;
using Newtonsoft.Json;
using Common;

namespace WebSite.Admin
{
	public partial class SettingsAdminPage : AdminPage
	{

		/// <summary>
		/// ASP.NET assigns these fields the markup controls with the same IDs. Each Fr/En pair
		/// holds one method's two labels, and each checkbox marks that method for counting.
		/// </summary>
		protected TextBox txtPaymentInteracFr;
		protected TextBox txtPaymentInteracEn;
		protected CheckBox chkPaymentInterac;
		protected TextBox txtPaymentVisaFr;
		protected TextBox txtPaymentVisaEn;
		protected CheckBox chkPaymentVisa;
		protected TextBox txtPaymentMasterCardFr;
		protected TextBox txtPaymentMasterCardEn;
		protected CheckBox chkPaymentMasterCard;
		protected TextBox txtPaymentAmexFr;
		protected TextBox txtPaymentAmexEn;
		protected CheckBox chkPaymentAmex;
		protected TextBox txtPaymentPayPalFr;
		protected TextBox txtPaymentPayPalEn;
		protected CheckBox chkPaymentPayPal;
		protected TextBox txtPaymentCreditNoteFr;
		protected TextBox txtPaymentCreditNoteEn;
		protected TextBox txtPaymentInteracTransferFr;
		protected TextBox txtPaymentInteracTransferEn;
		protected CheckBox chkPaymentInteracTransfer;
		/// <summary>
		/// The Generic1 method uses this box, txtPaymentGenericEn and chkPaymentGeneric; the
		/// English box and the checkbox have no digit in their names.
		/// </summary>
		protected TextBox txtPaymentGeneric1Fr;
		protected TextBox txtPaymentGenericEn;
		protected CheckBox chkPaymentGeneric;
		protected TextBox txtPaymentGeneric2Fr;
		protected TextBox txtPaymentGeneric2En;
		protected CheckBox chkPaymentGeneric2;
		protected TextBox txtPaymentCheckFr;
		protected TextBox txtPaymentCheckEn;
		protected CheckBox chkPaymentCheck;
		protected TextBox txtPaymentOtherFr;
		protected TextBox txtPaymentOtherEn;
		protected CheckBox chkPaymentOther;

		/// <summary>
		/// Edits the French and English labels of each payment method and which methods count in
		/// cash counting.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
            // This check also runs on postbacks. ASP.NET raises Save_Click only after Page_Load,
            // so the save is never reached before this call.
            SessionVariable.EnsurePermission(Permission.StoreEdit);

            if (!IsPostBack)
            {
                // Binding only on first load keeps posted edits from being overwritten before
                // Save_Click reads them.
                Bind();
                // The notice pointing to the newer configuration page is added only on first load,
                // not after a save.
                UserMessage.AddMessage (MsgCategory.Normal, @"La majorité des options ont été modifiées/déplacées/ajoutées dans une nouvelle page de configuration.",
                    "Nouvelle page de configuration",
                    "/admin/config/", "Voir la nouvelle page de configuration");
            }
		}

		private void Bind()
		{
			// GetT is called with true for each French box and false for each English one.
			var tr = Pos.Shared.Translation.Current;
			// The controls named for Interac are bound to the Cash method, both here and in
			// Save_Click; keep the pairs consistent in both methods.
			txtPaymentInteracFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Cash.ToString(), true);
			txtPaymentInteracEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Cash.ToString(), false);
			txtPaymentVisaFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardVisa.ToString(), true);
			txtPaymentVisaEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardVisa.ToString(), false);
			txtPaymentMasterCardFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardMasterCard.ToString(), true);
			txtPaymentMasterCardEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardMasterCard.ToString(), false);
			txtPaymentAmexFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardAmex.ToString(), true);
			txtPaymentAmexEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditCardAmex.ToString(), false);
			txtPaymentPayPalFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.PayPal.ToString(), true);
			txtPaymentPayPalEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.PayPal.ToString(), false);
			txtPaymentInteracTransferFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.InteracTransfer.ToString(), true);
			txtPaymentInteracTransferEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.InteracTransfer.ToString(), false);
			txtPaymentGeneric1Fr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Generic1.ToString(), true);
			txtPaymentGenericEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Generic1.ToString(), false);
			txtPaymentGeneric2Fr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Generic2.ToString(), true);
			txtPaymentGeneric2En.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Generic2.ToString(), false);
			txtPaymentCheckFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Cheque.ToString(), true);
			txtPaymentCheckEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Cheque.ToString(), false);
			// The Other controls are bound to Hidden1, both here and in Save_Click.
			txtPaymentOtherFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Hidden1.ToString(), true);
			txtPaymentOtherEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.Hidden1.ToString(), false);
			// Credit notes have labels but no counting checkbox, so they never appear in the
			// counting list.
			txtPaymentCreditNoteFr.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditAndDebitNote.ToString(), true);
			txtPaymentCreditNoteEn.Text = tr.GetT("Payment" + Pos.Shared.PaymentMethod.CreditAndDebitNote.ToString(), false);
			// PaymentsCounting holds a JSON array of integer enum values; an empty or missing
			// setting leaves every box unchecked.
			string paymentCounting = Settings.Get("PaymentsCounting");
			// Starts as an empty set, so every Contains below is false when the setting is blank.
			var paymentCountingList = new HashSet<PaymentMethod>();
			// A setting of "[2,5]" becomes the set {(PaymentMethod)2, (PaymentMethod)5}. Malformed
			// JSON makes DeserializeObject throw, and the page then fails to bind.
			if (!string.IsNullOrWhiteSpace(paymentCounting))
				paymentCountingList = new HashSet<PaymentMethod>(JsonConvert.DeserializeObject<List<int>>(paymentCounting).Select(a => (PaymentMethod)a));

			// Only the ten methods with a checkbox are read from the set. Any other value stored
			// in the setting is ignored here and dropped on the next save, because Save_Click
			// rebuilds the list from the checkboxes alone.
			chkPaymentInterac.Checked = paymentCountingList.Contains(PaymentMethod.Cash);
			chkPaymentVisa.Checked = paymentCountingList.Contains(PaymentMethod.CreditCardVisa);
			chkPaymentMasterCard.Checked = paymentCountingList.Contains(PaymentMethod.CreditCardMasterCard);
			chkPaymentAmex.Checked = paymentCountingList.Contains(PaymentMethod.CreditCardAmex);
			chkPaymentPayPal.Checked = paymentCountingList.Contains(PaymentMethod.PayPal);
			chkPaymentInteracTransfer.Checked = paymentCountingList.Contains(PaymentMethod.InteracTransfer);
			chkPaymentGeneric.Checked = paymentCountingList.Contains(PaymentMethod.Generic1);
			chkPaymentGeneric2.Checked = paymentCountingList.Contains(PaymentMethod.Generic2);
			chkPaymentCheck.Checked = paymentCountingList.Contains(PaymentMethod.Cheque);
			chkPaymentOther.Checked = paymentCountingList.Contains(PaymentMethod.Hidden1);
		}


		/// <summary>
		/// Saves labels and counting to two separate settings, one after the other. If the first
		/// save throws, the counting setting is left unchanged. The controls are not rebound
		/// afterwards, so the page shows the posted values.
		/// </summary>
		protected void Save_Click(object sender, System.EventArgs e)
		{
			// Loads the existing custom texts first so that keys not edited on this page are kept
			// when saved back.
			var tr = CustomTexts.LoadFromSetting(false, false);
			// Add is assumed to overwrite an existing key, since every save re-adds the same keys.
			tr.Add("Payment" + Pos.Shared.PaymentMethod.Cash.ToString(), new Bilingual(txtPaymentInteracFr.Text, txtPaymentInteracEn.Text));
			// Each label's key is "Payment" plus the enum member's name, the same key Bind reads
			// through GetT. Renaming a PaymentMethod member therefore changes the key it is saved
			// under.
			tr.Add("Payment" + Pos.Shared.PaymentMethod.CreditCardVisa.ToString(), new Bilingual(txtPaymentVisaFr.Text, txtPaymentVisaEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.CreditCardMasterCard.ToString(), new Bilingual(txtPaymentMasterCardFr.Text, txtPaymentMasterCardEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.CreditCardAmex.ToString(), new Bilingual(txtPaymentAmexFr.Text, txtPaymentAmexEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.PayPal.ToString(), new Bilingual(txtPaymentPayPalFr.Text, txtPaymentPayPalEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.InteracTransfer.ToString(), new Bilingual(txtPaymentInteracTransferFr.Text, txtPaymentInteracTransferEn.Text));
			// The French box for Generic1 pairs with the English box named without the digit,
			// matching Bind.
			tr.Add("Payment" + Pos.Shared.PaymentMethod.Generic1.ToString(), new Bilingual(txtPaymentGeneric1Fr.Text, txtPaymentGenericEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.Generic2.ToString(), new Bilingual(txtPaymentGeneric2Fr.Text, txtPaymentGeneric2En.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.Cheque.ToString(), new Bilingual(txtPaymentCheckFr.Text, txtPaymentCheckEn.Text));
			tr.Add("Payment" + Pos.Shared.PaymentMethod.Hidden1.ToString(), new Bilingual(txtPaymentOtherFr.Text, txtPaymentOtherEn.Text));
			// The credit note labels are saved with the rest even though they have no counting
			// checkbox.
			tr.Add("Payment" + Pos.Shared.PaymentMethod.CreditAndDebitNote.ToString(), new Bilingual(txtPaymentCreditNoteFr.Text, txtPaymentCreditNoteEn.Text));
			// All eleven keys are persisted in one call, after every Add has run.
			tr.SaveToSetting();

			// Order here differs from Bind but does not matter, since Bind reads the list into a
			// set.
			var paymentCountingList = new List<PaymentMethod>();
			// The list is rebuilt from scratch on each save. With only Visa and Cheque checked it
			// holds those two members and replaces whatever the setting held before; with no box
			// checked it serializes as an empty array, which Bind reads back as no methods.
			if (chkPaymentInterac.Checked) paymentCountingList.Add(PaymentMethod.Cash);
			if (chkPaymentVisa.Checked) paymentCountingList.Add(PaymentMethod.CreditCardVisa);
			if (chkPaymentMasterCard.Checked) paymentCountingList.Add(PaymentMethod.CreditCardMasterCard);
			if (chkPaymentAmex.Checked) paymentCountingList.Add(PaymentMethod.CreditCardAmex);
			if (chkPaymentPayPal.Checked) paymentCountingList.Add(PaymentMethod.PayPal);
			if (chkPaymentGeneric.Checked) paymentCountingList.Add(PaymentMethod.Generic1);
			if (chkPaymentInteracTransfer.Checked) paymentCountingList.Add(PaymentMethod.InteracTransfer);
			if (chkPaymentGeneric2.Checked) paymentCountingList.Add(PaymentMethod.Generic2);
			if (chkPaymentCheck.Checked) paymentCountingList.Add(PaymentMethod.Cheque);
			if (chkPaymentOther.Checked) paymentCountingList.Add(PaymentMethod.Hidden1);
			// Stored as integers, so renumbering PaymentMethod values would change which boxes
			// appear checked.
			Settings.Update("PaymentsCounting", JsonConvert.SerializeObject(paymentCountingList));
		}

	}
}
