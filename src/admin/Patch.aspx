<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Patch.aspx.cs" Inherits="WebSite.Admin.Patch" MasterPageFile="~/admin/AdminMP.Master" Title="Mises à jour" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Mises à jour de la base de données</h1>
    <p>Version : <span id="version"><%= Pos.Shared.Settings.Current.Version %></span> / <%= WebSite.Admin.Patch.LatestVersion %></p>
    <p><asp:Button ID="cmdApplyUpdate" runat="server" OnClick="cmdApplyUpdate_Click" /></p>
    <p><button type="button" id="applyAll">Installer toutes les mises à jour</button></p>
    <ol id="results"></ol>
    <script>
        document.getElementById('applyAll').onclick = function () {
            fetch('/api/patch/apply', { method: 'POST', credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (steps) {
                steps.forEach(function (step) {
                    var li = document.getElementById('results').appendChild(document.createElement('li'));
                    li.textContent = '#' + (step.PatchNumber + 1) + (step.Success ? ' : ' : ' : échec : ') + step.Messages.map(function (m) { return (m.Title ? m.Title + ' ' : '') + m.Text; }).join(' ; ');
                });
            });
        };
    </script>
</asp:Content>
