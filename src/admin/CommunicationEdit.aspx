<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CommunicationEdit.aspx.cs" Inherits="WebSite.Admin.CommunicationEdit" MasterPageFile="~/admin/AdminMP.Master" Title="Courriel automatique" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Courriel automatique</h1>
    <p>Champs : {0} courriel, {1} commande, {2} nom, {3:clé} valeur de la clé.</p>
    <h2>Français</h2>
    <p>Titre <input id="titlefr" size="80" /></p>
    <textarea id="htmlfr" rows="12" cols="100"></textarea>
    <div class="english">
    <h2>English</h2>
    <p>Title <input id="titleen" size="80" /></p>
    <textarea id="htmlen" rows="12" cols="100"></textarea>
    </div>
    <p><button type="button" id="save">Enregistrer</button> <span id="saved"></span></p>
    <h2>Envoyer un test</h2>
    <p>Courriel <input id="testEmail" /> <select id="testLang"><option>fr</option><option>en</option></select>
        <button type="button" id="send">Envoyer</button> <span id="sendResult"></span></p>
    <script>
        var c = _communication;
        document.getElementById('titlefr').value = c.TitleFr || '';
        document.getElementById('htmlfr').value = c.HtmlFr || '';
        document.getElementById('titleen').value = c.TitleEn || '';
        document.getElementById('htmlen').value = c.HtmlEn || '';
        var url = 'AjaxCommunication.ashx?id=' + _idCommunication + '&action=';
        document.getElementById('save').onclick = function () {
            Promise.all(['fr', 'en'].map(function (l) {
                return fetch(url + 'set' + l + '&title=' + encodeURIComponent(document.getElementById('title' + l).value),
                    { method: 'POST', body: document.getElementById('html' + l).value });
            })).then(function () { document.getElementById('saved').textContent = 'Enregistré'; });
        };
        document.getElementById('send').onclick = function () {
            var email = encodeURIComponent(document.getElementById('testEmail').value);
            var go = function (extra) {
                fetch(url + 'sendEmail&value=' + email + '&lang=' + document.getElementById('testLang').value + extra)
                    .then(function (r) { return r.text(); })
                    .then(function (t) { document.getElementById('sendResult').textContent = t || 'Envoyé'; });
            };
            if (_idCommunication == 16)
                fetch(url + 'getUserId&value=' + email).then(function (r) { return r.text(); }).then(function (id) { go('&idSupplier=' + id); });
            else
                go('');
        };
    </script>
</asp:Content>
