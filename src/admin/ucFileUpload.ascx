<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ucFileUpload.ascx.cs" Inherits="WebSite.Admin.ucFileUpload" %>
<div class="file-upload">
    <label>Fichiers <input type="file" multiple="multiple" /></label>
    <button type="button" onclick="fileUploadSend(this.parentNode)">Téléverser</button>
    <ul></ul>
</div>
<script>
    function fileUploadSend(div) {
        var data = new FormData();
        Array.prototype.forEach.call(div.querySelector('input[type=file]').files, function (f) { data.append('files[]', f); });
        fetch('/admin/FileUpload.ashx', { method: 'POST', body: data, credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (res) {
            res.files.forEach(function (f) {
                var li = div.querySelector('ul').appendChild(document.createElement('li'));
                if (f.error) { li.textContent = f.name + ' : ' + f.error; return; }
                var a = li.appendChild(document.createElement('a'));
                a.href = f.url; a.textContent = f.name;
            });
        });
    }
</script>
