<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebPageReferrers.aspx.cs" Inherits="WebSite.Admin.PageReferrers" MasterPageFile="~/admin/AdminMP.Master" Title="Référents" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Référents</h1>
    <p>
        <label><input type="checkbox" id="enableReferrals" onchange="fetch('/admin/AjaxReferral.ashx?enable=' + this.checked, { credentials: 'same-origin' })" /> Programme de référencement actif</label>
        <span id="refDisplayWelcome"></span>
    </p>
    <asp:SqlDataSource ID="SqlReferrers" runat="server" />
    <asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" DataKeyNames="Id"
        OnRowEditing="grid_RowEditing" OnRowUpdating="grid_RowUpdating" OnRowDeleting="grid_RowDeleting">
        <Columns>
            <asp:BoundField DataField="Id" HeaderText="#" ReadOnly="true" />
            <asp:BoundField DataField="Code" HeaderText="Code (?ref=)" />
            <asp:BoundField DataField="Name" HeaderText="Nom" />
            <asp:CommandField ButtonType="Button" ShowEditButton="true" ShowDeleteButton="true" ShowCancelButton="false" EditText="Modifier" UpdateText="Enregistrer" DeleteText="Supprimer" />
        </Columns>
    </asp:GridView>
    <asp:Button ID="cmdAdd" runat="server" Text="Ajouter" OnClick="cmdAdd_Click" />
    <script>
        document.getElementById('refDisplayWelcome').textContent = _settings.RefDisplayWelcome ? 'Message de bienvenue affiché aux visiteurs référés' : 'Pas de message de bienvenue';
    </script>
</asp:Content>
