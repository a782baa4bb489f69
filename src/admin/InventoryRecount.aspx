<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InventoryRecount.aspx.cs" Inherits="WebSite.Admin.InventoryRecount" MasterPageFile="~/admin/AdminMP.Master" Title="Mode inventaire" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Mode inventaire</h1>
    <p>Le mode inventaire remet à zéro les quantités comptées du magasin; les caisses passent en mode inventaire.</p>
    <asp:DropDownList ID="lstInventoryModeStoreStart" runat="server" />
    <asp:CheckBox ID="chkExcludeRecycleProducts" runat="server" Text="Exclure les produits recyclés" />
    <asp:CheckBox ID="chkRecycleProductsOnly" runat="server" Text="Produits recyclés seulement" />
    <asp:Button ID="cmdInventaireStart" runat="server" Text="Démarrer le mode inventaire" OnClick="cmdModeInventaire_Click" />
    <p id="progress"></p>
    <script>
        var socket = new WebSocket(_websocketurl);
        socket.onmessage = function (e) {
            var m = JSON.parse(e.data);
            if (m.Type === 'InventoryModeStatus') document.getElementById('progress').textContent = m.Store + ' ' + Math.round(m.Percentage * 100) + ' % ' + m.Display;
        };
    </script>
</asp:Content>
