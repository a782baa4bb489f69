<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Favicon.aspx.cs" Inherits="WebSite.Admin.config.Favicon" MasterPageFile="~/admin/AdminMP.Master" Title="Icône du site" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Pos.Shared.Translation.Render(this) %>
    <h1>Icône du site</h1>
    <p id="status"></p>
    <p><img id="icon" src="" alt="" width="32" height="32" /></p>
    <p><label>Image <input type="file" id="file" accept="image/*" /></label>
        <button type="button" onclick="upload()">Téléverser</button>
        <button type="button" id="remove" onclick="post('/admin/favicon/remove')"></button></p>
    <script>
        document.getElementById('remove').textContent = _texts.Remove;
        function show(setting) {
            _faviconSetting = setting;
            document.getElementById('status').textContent = setting.IsEnable ? 'Icône active' : 'Aucune icône';
            document.getElementById('icon').src = setting.IsEnable ? '/images/favicon/favicon-32.png?v=' + setting.Version : '';
        }
        function post(url, body) {
            fetch(url, { method: 'POST', body: body, credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(show);
        }
        function upload() {
            var data = new FormData();
            data.append('file', document.getElementById('file').files[0]);
            post('/admin/favicon/upload', data);
        }
        show(_faviconSetting);
    </script>
</asp:Content>
