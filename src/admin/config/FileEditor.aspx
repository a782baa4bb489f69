<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FileEditor.aspx.cs" Inherits="WebSite.Admin.config.FileEditor" MasterPageFile="~/admin/AdminMP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1 id="h1" runat="server"></h1>
    <pre id="editor" runat="server" contenteditable="true" style="min-height: 20em; border: 1px solid #ccc;"></pre>
    <button type="button" onclick="save(this)">Enregistrer</button>
    <script>
        function save(button) {
            fetch('/admin/api/editor/save' + location.search, { method: 'POST', body: document.getElementById('<%= editor.ClientID %>').innerText, credentials: 'same-origin' })
                .then(function (r) { return r.json(); }).then(function (ok) { button.textContent = ok === true ? 'Enregistré' : 'Erreur'; });
        }
    </script>
</asp:Content>
