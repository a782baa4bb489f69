using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebSite
{
    public partial class POSViewOrder
    {
        protected HtmlGenericControl divTitle;
        protected Literal lblOrderDate;
        protected HtmlImage logo;
        protected Literal lblBillingAddress;
        protected HtmlTableCell colCode;
        protected HtmlTableCell colBarCode;
        protected HtmlTableCell colSupplierCode;
        protected HtmlTableCell colAttrib1;
        protected HtmlTableCell colAttrib2;
        protected HtmlTableCell colAttrib3;
        protected HtmlTableCell colVolume;
        protected HtmlTableCell colCost;
        protected HtmlTableCell colPrice;
        protected HtmlTableCell colTotal;
        protected HtmlTableCell colTax;
        protected Literal lblLines;
        protected Literal lblNbArticles;
        protected HtmlGenericControl divPayment;
        protected Literal lblPaymenetMode;
        protected Literal lblNote;
        protected HtmlTableRow rowTotalCost;
        protected Literal lblTotalCost;
        protected HtmlTableRow rowGlobalDiscount;
        protected Literal lblGlobalDiscount;
        protected HtmlTableRow rowPayWithPoints;
        protected Literal lblPayWithPoints;
        protected HtmlTableRow rowSubTotalItem;
        protected Literal lblSubTotalItem;
        protected HtmlTableRow rowPreparationFee;
        protected Literal lblPreparationFee;
        protected HtmlTableRow rowTransport;
        protected Literal lblTransport;
        protected HtmlTableRow rowSubTotal;
        protected Literal lblSubTotal;
        protected HtmlTableRow rowtps;
        protected Literal lblTPS;
        protected HtmlTableRow rowtvp;
        protected Literal lblTVP;
        protected HtmlTableRow rowTotal;
        protected Literal lblTotal;
        protected HtmlGenericControl tbodyPayment;
        protected HtmlGenericControl divSignature;
        protected HtmlImage imgSignature;
        protected Label lblSignatureName;
        protected Label lblSignatureDate;
        protected HtmlImage imgBarcode;
        protected Literal customCSS;
    }
}
