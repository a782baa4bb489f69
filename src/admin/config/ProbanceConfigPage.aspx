<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProbanceConfigPage.cs" Inherits="WebSite.Admin.config.ProbanceConfigPage" MasterPageFile="~/admin/AdminMP.Master" Title="Probance" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Probance</h1>
    <table><tbody id="probance"></tbody></table>
    <script>
        Object.keys(_probanceSettings).forEach(function (key) {
            var tr = document.getElementById('probance').insertRow();
            tr.insertCell().textContent = key;
            tr.insertCell().textContent = _probanceSettings[key];
        });
    </script>
</asp:Content>
