<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Magasin.aspx.cs" Inherits="WebSite.Admin.config.Magasin" MasterPageFile="~/admin/AdminMP.Master" Title="Magasin" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1 id="storeName"></h1>
    <p id="storeDefault"></p>
    <p>Courriel de l'administration : <span id="emailAdmin"></span>, des commandes aux fournisseurs : <span id="emailSupplierOrder"></span>, des clients : <span id="emailCustomers"></span></p>
    <h2>Magasins</h2>
    <ul id="stores"></ul>
    <script>
        if (typeof _store !== 'undefined') {
            document.getElementById('storeName').textContent = _store.Name;
            document.getElementById('storeDefault').textContent = _store.IsDefault ? 'Magasin par défaut' : '';
            document.getElementById('emailAdmin').textContent = _EmailAdmin || '';
            document.getElementById('emailSupplierOrder').textContent = _EmailSupplierOrder || '';
            document.getElementById('emailCustomers').textContent = _EmailCustomers || '';
            _stores.forEach(function (s) {
                var a = document.getElementById('stores').appendChild(document.createElement('li')).appendChild(document.createElement('a'));
                a.href = '?id=' + s.Id; a.textContent = s.Name + (s.Enable ? '' : ' (inactif)');
            });
        }
    </script>
</asp:Content>
