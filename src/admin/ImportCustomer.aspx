<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportCustomer.aspx.cs" Inherits="WebSite.Admin.ImportCustomer" MasterPageFile="~/admin/AdminMP.Master" Title="Importer des clients" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Importer des clients</h1>
    <div id="step1" runat="server">
        <p>Fichier texte délimité, la première ligne donnant le nom des colonnes.</p>
        <p><label>Fichier <asp:FileUpload ID="file" runat="server" /></label></p>
        <p><label>Délimiteur (tabulation si vide) <asp:TextBox ID="txtDelimiter" runat="server" MaxLength="1" Columns="2" /></label></p>
        <p><asp:CheckBox ID="chkCharset1052" runat="server" Text="Fichier Windows (ANSI) plutôt que UTF-8" /></p>
        <asp:Button ID="cmdUpload" runat="server" Text="Téléverser" OnClick="cmdUpload_Click" />
    </div>
    <div id="step2" runat="server">
        <asp:Button ID="cmdRestart" runat="server" Text="Recommencer" OnClick="cmdRestart_Click" />
        <table>
            <thead><tr><th>Colonne</th><th>Première ligne</th><th>Champ</th></tr></thead>
            <tr><td><asp:TextBox ID="txtHeader1" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField1" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField1" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader2" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField2" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField2" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader3" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField3" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField3" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader4" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField4" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField4" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader5" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField5" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField5" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader6" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField6" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField6" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader7" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField7" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField7" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader8" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField8" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField8" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader9" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField9" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField9" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader10" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField10" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField10" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader11" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField11" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField11" runat="server" /></td></tr>
            <tr><td><asp:TextBox ID="txtHeader12" runat="server" ReadOnly="true" /></td><td><asp:TextBox ID="txtField12" runat="server" ReadOnly="true" /></td><td><asp:DropDownList ID="lstField12" runat="server" /></td></tr>
        </table>
        <p><label>Ajouter au groupe <asp:DropDownList ID="lstGroup" runat="server" /></label></p>
        <p><asp:CheckBox ID="chkUpdateIfExisting" runat="server" Text="Mettre à jour les clients existants" /></p>
        <p><asp:CheckBox ID="chkPointsAdd" runat="server" Text="Ajouter les points à ceux du client" /></p>
        <p><label>Facteur de conversion des points <asp:TextBox ID="txtPointConversionFactor" runat="server" Text="1" /></label></p>
        <asp:Button ID="cmdImport" runat="server" Text="Importer" OnClick="cmdImport_Click" />
    </div>
</asp:Content>
