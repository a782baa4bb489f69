<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Text.aspx.cs" Inherits="WebSite.Admin.config.Text" MasterPageFile="~/admin/AdminMP.Master" Title="Textes" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Textes</h1>
    <p>Un texte personnalisé remplace le texte original sur le site ; vide, il le rétablit.</p>
    <table>
        <thead><tr><th>Clé</th><th>Original</th><th>Texte</th><th>Texte (anglais)</th><th></th></tr></thead>
        <tbody id="entries"></tbody>
    </table>
    <script>
        _entries.forEach(function (entry) {
            var tr = document.getElementById('entries').insertRow();
            tr.insertCell().textContent = entry.Code;
            tr.insertCell().textContent = entry.OriginalText ? (entry.OriginalText.Fr || '') + ' / ' + (entry.OriginalText.En || '') : '';
            var inputs = ['Fr', 'En'].map(function (lang) {
                var input = tr.insertCell().appendChild(document.createElement(entry.IsMultiline ? 'textarea' : 'input'));
                input.value = (entry.Text && entry.Text[lang]) || '';
                return input;
            });
            var button = tr.insertCell().appendChild(document.createElement('button'));
            button.type = 'button'; button.textContent = 'Enregistrer';
            button.onclick = function () {
                entry.Text = { Fr: inputs[0].value, En: inputs[1].value };
                fetch('/admin/api/dictionary/custom/save', { method: 'POST', body: JSON.stringify(entry), credentials: 'same-origin' })
                    .then(function (r) { return r.json(); }).then(function (ok) { button.textContent = ok === true ? 'Enregistré' : 'Erreur'; });
            };
        });
    </script>
</asp:Content>
