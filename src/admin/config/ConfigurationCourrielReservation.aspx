<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ConfigurationCourrielReservation.aspx.cs" Inherits="WebSite.Admin.config.ConfigurationCourrielReservation" MasterPageFile="~/admin/AdminMP.Master" Title="Courriels des réservations" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Courriels des réservations</h1>
    <%= Pos.Shared.Translation.Render(this) %>
    <table><tbody id="texts"></tbody></table>
    <script>
        Object.keys(_texts).forEach(function (key) {
            var tr = document.getElementById('texts').insertRow();
            tr.insertCell().textContent = key;
            tr.insertCell().textContent = _texts[key];
        });
    </script>
</asp:Content>
