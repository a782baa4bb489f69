/*
 * Lets shop-settings managers view and edit storefront options: payment choices, product listing
 * and sorting, display flags and new-product rules. Page_Load fills the three sorting lists with
 * an empty entry plus every attribute before Bind copies the current settings into the controls,
 * so each stored selection has an item to match. Save_Click writes each control back under its
 * settings key and then calls Product.FlushNewProduct.
 */
using WebSite;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Oblelor;

namespace WebSite.Admin
{
  public partial class SettingsWeb : AdminPage
  {
    protected CheckBox chkPaiementAmex;
    protected CheckBox chkPaiementNet30Days;
    protected TextBox txtInteractEmail;
    protected TextBox txtPayPalApiSignature;
    protected TextBox txtNewNbWeeks;
    protected TextBox txtNewProductCountMaxListing;
    protected CheckBox chkProductMatrixIncludeMultipleDimensionChange;
    protected TextBox txtProductNbSuggestions;
    protected CheckBox chkDisplayProductCodeOnline;
    protected CheckBox chkDisplaySupplierCodeOnline;
    protected CheckBox chkDisplayProductOnlineInventoryIsAllStores;
    protected TextBox txtProductPrimaryImageSize;
    protected DropDownList lstProductTitleWeb;

    protected DropDownList lstSortingDefaultAttrib;
    protected DropDownList lstSortingDefaultAttrib2;
    protected DropDownList lstSortingDefaultAttrib3;
    protected TextBox txtNumberOfProductPerPage;
    protected TextBox txtAttributValueVisibleMax;
    protected CheckBox chkCopyPictureOnCreateProduct;

    protected void Page_Load(object sender, EventArgs e)
    {
      SessionVariable.EnsurePermission(Pos.Shared.Permission.ManageShopSettings);
      // Lists and values are built only on the first request. On postback, the controls keep the
      // posted values that Save_Click reads.
      if (!IsPostBack)
      {
        // The leading empty item lets each list hold no attribute.
        lstSortingDefaultAttrib.Items.Add(string.Empty);
        lstSortingDefaultAttrib2.Items.Add(string.Empty);
        lstSortingDefaultAttrib3.Items.Add(string.Empty);
        foreach (var att in Db.Attributs.Find())
        {
          lstSortingDefaultAttrib.Items.Add(new ListItem(att.Name, att.Id.ToString()));
          lstSortingDefaultAttrib2.Items.Add(new ListItem(att.Name, att.Id.ToString()));
          lstSortingDefaultAttrib3.Items.Add(new ListItem(att.Name, att.Id.ToString()));
        }
        Bind();
      }
    }

    private void Bind()
    {
      Pos.Shared.Settings settings = Pos.Shared.Settings.Current;
      txtNumberOfProductPerPage.Text = settings.NbProductsPerPage.ToString();
      chkProductMatrixIncludeMultipleDimensionChange.Checked = settings.ProductMatrixIncludeMultipleDimensionChange;
      txtAttributValueVisibleMax.Text = settings.AttributValueVisibleMax.ToString();
      chkPaiementAmex.Checked = settings.AcceptPaymentAmex;
      chkPaiementNet30Days.Checked = settings.AcceptPaymentNet30Days;
      txtInteractEmail.Text = settings.PaymentInteractEmail;
      // Each stored attribute id is matched against the item values added in Page_Load.
      lstSortingDefaultAttrib.SelectedValue = settings.SortingDefaultAttrib.ToString();
      lstSortingDefaultAttrib2.SelectedValue = settings.SortingDefaultAttrib2.ToString();
      lstSortingDefaultAttrib3.SelectedValue = settings.SortingDefaultAttrib3.ToString();
      // The enum is compared by its numeric value, so the list items must carry numbers as their
      // values.
      lstProductTitleWeb.SelectedValue = ((int)settings.ProductTitleWeb).ToString();
      txtProductNbSuggestions.Text = settings.ProductNbSuggestions.ToString();
      chkDisplayProductCodeOnline.Checked = settings.DisplayProductCodeOnline;
      chkDisplaySupplierCodeOnline.Checked = settings.DisplaySupplierCodeOnline;
      chkDisplayProductOnlineInventoryIsAllStores.Checked = settings.DisplayProductOnlineInventoryIsAllStores;
      txtProductPrimaryImageSize.Text = settings.DisplayProductPrimaryImageSize.ToString();
      txtNewNbWeeks.Text = settings.NewProductNbWeeks.ToString();
      // Displayed through AmountToStringSmart, but saved back as the raw text.
      txtNewProductCountMaxListing.Text = Pos.Shared.Util.AmountToStringSmart(settings.NewProductCountMaxListing, true);
      // Read under a raw key with StrToBool, so a missing or unparsable value shows as unchecked.
      chkCopyPictureOnCreateProduct.Checked = Pos.Shared.Util.StrToBool(settings.Get("CopyPictureOnCreateProduct"), false);
    }

    /// <summary>
    /// The settings object is updated in place. The page is not rebound afterwards, so the controls
    /// keep showing the values as submitted.
    /// </summary>
    protected void Save_Click(object sender, EventArgs e)
    {
      Pos.Shared.Settings settings = Pos.Shared.Settings.Current;

      // Each key is written exactly as given here, with or without a leading underscore, while
      // Bind reads most of the same values through typed properties.
      settings.Update("_ProductMatrixIncludeMultipleDimensionChange", chkProductMatrixIncludeMultipleDimensionChange.Checked);
      settings.Update("_AttributValueVisibleMax", txtAttributValueVisibleMax.Text);
      settings.Update("_AcceptPaymentAmex", chkPaiementAmex.Checked);
      settings.Update("_AcceptPaymentNet30Days", chkPaiementNet30Days.Checked);
      settings.Update("_PaymentInteractEmail", txtInteractEmail.Text);
      settings.Update("SortingDefaultAttrib", lstSortingDefaultAttrib.SelectedValue);
      settings.Update("SortingDefaultAttrib2", lstSortingDefaultAttrib2.SelectedValue);
      settings.Update("SortingDefaultAttrib3", lstSortingDefaultAttrib3.SelectedValue);
      settings.Update("_NbOfProductPerPage", txtNumberOfProductPerPage.Text);
      settings.Update("ProductTitleWeb", lstProductTitleWeb.SelectedValue);
      // Only the suggestion count is normalized, so non-numeric input is saved as 0; the other
      // text fields go in as typed.
      settings.Update("_ProductNbSuggestions", Pos.Shared.Util.StrToInt(txtProductNbSuggestions.Text, 0).ToString());
      settings.Update("DisplayProductCodeOnline", chkDisplayProductCodeOnline.Checked);
      settings.Update("DisplaySupplierCodeOnline", chkDisplaySupplierCodeOnline.Checked);
      settings.Update("_DisplayProductOnlineInventoryIsAllStores", chkDisplayProductOnlineInventoryIsAllStores.Checked);
      settings.Update("_DisplayProductPrimaryImageSize", txtProductPrimaryImageSize.Text);
      settings.Update("_NewProductNbWeeks", txtNewNbWeeks.Text);
      settings.Update("_NewProductCountMaxListing", txtNewProductCountMaxListing.Text);
      // Uses the same raw key that Bind reads through settings.Get.
      settings.Update("CopyPictureOnCreateProduct", chkCopyPictureOnCreateProduct.Checked);

      // Called once, after every update has been applied.
      Pos.Shared.Product.FlushNewProduct();
    }
  }
}
