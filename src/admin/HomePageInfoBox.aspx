<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HomePageInfoBox.aspx.cs" Inherits="WebSite.Admin.HomePageInfoBox" MasterPageFile="~/admin/AdminMP.Master" Title="Boîtes image et lien" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Boîtes image et lien</h1>
    <div class="info-boxes"><%= RenderInfoBoxes %></div>
    <h2 id="boxFormTitle">Ajouter une boîte</h2>
    <input type="hidden" id="txtMessageBoxId" runat="server" />
    <p><label>Langue <select id="lang" onchange="document.getElementById('<%= txtLang.ClientID %>').value = this.value"><option value="fr">Français</option><option value="en">English</option></select></label>
        <input type="hidden" id="txtLang" runat="server" value="fr" /></p>
    <p><asp:Label AssociatedControlID="txtTitle1" runat="server" Text="Titre" /> <asp:TextBox ID="txtTitle1" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtTitle2" runat="server" Text="Sous-titre" /> <asp:TextBox ID="txtTitle2" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtUrl" runat="server" Text="Lien" /> <asp:TextBox ID="txtUrl" runat="server" /></p>
    <p><asp:Label AssociatedControlID="txtDisplayOrder" runat="server" Text="Ordre" /> <asp:TextBox ID="txtDisplayOrder" runat="server" /></p>
    <p><asp:Label AssociatedControlID="file" runat="server" Text="Image" /> <asp:FileUpload ID="file" runat="server" /></p>
    <asp:Button ID="cmdSaveBox" runat="server" Text="Enregistrer" OnClick="cmdSaveBox_Click" />
    <script>
        function InfoBoxDelete(id, title) {
            if (confirm('Effacer « ' + title + ' » ?')) location.href = '?set=' + (new URLSearchParams(location.search).get('set') || 1) + '&delete=' + id;
        }
        function InfoBoxEdit(id, lang, url, title1, title2, displayOrder) {
            document.getElementById('<%= txtMessageBoxId.ClientID %>').value = id;
            document.getElementById('<%= txtLang.ClientID %>').value = lang;
            document.getElementById('lang').value = lang;
            document.getElementById('<%= txtUrl.ClientID %>').value = url;
            document.getElementById('<%= txtTitle1.ClientID %>').value = title1;
            document.getElementById('<%= txtTitle2.ClientID %>').value = title2;
            document.getElementById('<%= txtDisplayOrder.ClientID %>').value = displayOrder;
            document.getElementById('boxFormTitle').textContent = 'Modifier la boîte';
        }
    </script>
</asp:Content>
