<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Settings.aspx.cs" Inherits="WebSite.Admin.SettingsAdminPage" MasterPageFile="~/admin/AdminMP.Master" Title="Modes de paiement" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Modes de paiement</h1>
    <table>
        <thead><tr><th>Mode</th><th>Texte</th><th>Texte (anglais)</th><th>Compté à la fermeture de caisse</th></tr></thead>
        <tr><td>Comptant / Interac</td><td><asp:TextBox ID="txtPaymentInteracFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentInteracEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentInterac" runat="server" /></td></tr>
        <tr><td>Visa</td><td><asp:TextBox ID="txtPaymentVisaFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentVisaEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentVisa" runat="server" /></td></tr>
        <tr><td>MasterCard</td><td><asp:TextBox ID="txtPaymentMasterCardFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentMasterCardEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentMasterCard" runat="server" /></td></tr>
        <tr><td>Amex</td><td><asp:TextBox ID="txtPaymentAmexFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentAmexEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentAmex" runat="server" /></td></tr>
        <tr><td>PayPal</td><td><asp:TextBox ID="txtPaymentPayPalFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentPayPalEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentPayPal" runat="server" /></td></tr>
        <tr><td>Virement Interac</td><td><asp:TextBox ID="txtPaymentInteracTransferFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentInteracTransferEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentInteracTransfer" runat="server" /></td></tr>
        <tr><td>Générique 1</td><td><asp:TextBox ID="txtPaymentGeneric1Fr" runat="server" /></td><td><asp:TextBox ID="txtPaymentGenericEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentGeneric" runat="server" /></td></tr>
        <tr><td>Générique 2</td><td><asp:TextBox ID="txtPaymentGeneric2Fr" runat="server" /></td><td><asp:TextBox ID="txtPaymentGeneric2En" runat="server" /></td><td><asp:CheckBox ID="chkPaymentGeneric2" runat="server" /></td></tr>
        <tr><td>Chèque</td><td><asp:TextBox ID="txtPaymentCheckFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentCheckEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentCheck" runat="server" /></td></tr>
        <tr><td>Autre</td><td><asp:TextBox ID="txtPaymentOtherFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentOtherEn" runat="server" /></td><td><asp:CheckBox ID="chkPaymentOther" runat="server" /></td></tr>
        <tr><td>Note de crédit</td><td><asp:TextBox ID="txtPaymentCreditNoteFr" runat="server" /></td><td><asp:TextBox ID="txtPaymentCreditNoteEn" runat="server" /></td><td></td></tr>
    </table>
    <asp:Button ID="cmdSave" runat="server" Text="Enregistrer" OnClick="Save_Click" />
</asp:Content>
