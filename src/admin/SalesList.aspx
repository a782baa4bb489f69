<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SalesList.aspx.cs" Inherits="WebSite.Admin.SalesList" MasterPageFile="~/admin/AdminMP.Master" Title="Liste des ventes" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Liste des ventes</h1>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" />
    <table id="sales">
        <thead><tr><th>Transaction</th><th>Total</th><th>Client</th><th>Web</th><th>Date</th><th>Taxes</th><th>Transport</th><th>Magasin</th><th>Paiement</th><th>Commande web</th><th>Envoyée</th></tr></thead>
        <tbody></tbody>
    </table>
    <script>
        function when(unix) { return unix ? new Date(unix * 1000).toLocaleString() : ''; }
        function link(url, text) { var a = document.createElement('a'); a.href = url; a.textContent = text; return a; }
        fetch('/admin/ajax/SalesList.axd' + location.search, { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (data) {
            data.aaData.forEach(function (row) {
                var tr = document.querySelector('#sales tbody').insertRow();
                var id = tr.insertCell();
                if (row[0]) id.appendChild(link(row[5], '#' + row[0])); else id.textContent = 'réservation';
                tr.insertCell().textContent = row[1];
                tr.insertCell().appendChild(link('SalesList.aspx?idCustomer=' + row[3], row[2]));
                tr.insertCell().textContent = row[4] ? 'oui' : '';
                tr.insertCell().textContent = when(row[6]);
                tr.insertCell().textContent = row[7];
                tr.insertCell().textContent = row[8];
                tr.insertCell().textContent = row[9];
                tr.insertCell().innerHTML = row[10];
                var order = tr.insertCell();
                if (row[11]) order.appendChild(link(row[12], 'C' + row[11]));
                tr.insertCell().textContent = when(row[13]);
            });
        });
    </script>
</asp:Content>
