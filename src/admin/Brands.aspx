<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Brands.aspx.cs" Inherits="WebSite.Admin.Brands" MasterPageFile="~/admin/AdminMP.Master" Title="Marques et fournisseurs" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Marques et fournisseurs</h1>
    <table>
        <thead><tr><th>No</th><th>Nom</th><th>Type</th></tr></thead>
        <tbody id="brands"></tbody>
    </table>
    <script>
        fetch('/BrandsListingHandler', { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (brands) {
            brands.forEach(function (b) {
                var tr = document.getElementById('brands').insertRow();
                tr.insertCell().textContent = b.Id;
                tr.insertCell().textContent = b.Title;
                tr.insertCell().textContent = b.Type;
            });
        });
    </script>
</asp:Content>
