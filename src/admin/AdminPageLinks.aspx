<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdminPageLinks.aspx.cs" Inherits="WebSite.Admin.AdminPageLinks" MasterPageFile="~/admin/AdminMP.Master" Title="Liens" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Liens</h1>
    <ul id="links"></ul>
    <script>
        document.addEventListener('DOMContentLoaded', function () {
            var text = function (v) { return v && typeof v === 'object' ? (v.Text || v.Fr || '') : (v || ''); };
            (typeof _links !== 'undefined' && _links || []).forEach(function (l) {
                var a = document.createElement('a');
                a.href = text(l.Url);
                a.textContent = text(l.Title) || a.href;
                document.getElementById('links').appendChild(document.createElement('li')).appendChild(a);
            });
        });
    </script>
</asp:Content>
