<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SettingsEmail.aspx.cs" Inherits="WebSite.Admin.SettingsEmail" MasterPageFile="~/admin/AdminMP.Master" Title="Courriels" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Envoi des courriels</h1>
    <p>Expéditeur : <span id="emailFrom"></span></p>
    <table><tbody id="smtp"></tbody></table>
    <script>
        document.getElementById('emailFrom').textContent = _EmailFrom || '';
        ['Host', 'Port', 'Username', 'EnableSsl'].forEach(function (k) {
            var tr = document.getElementById('smtp').insertRow();
            tr.insertCell().textContent = k;
            tr.insertCell().textContent = _SMTP[k] == null ? '' : _SMTP[k];
        });
    </script>
</asp:Content>
