<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ConfigurationPage.aspx.cs" Inherits="WebSite.Admin.ConfigurationPage" MasterPageFile="~/admin/AdminMP.Master" Title="Configuration" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Configuration</h1>
    <%= Pos.Shared.Translation.Render(this) %>
    <table>
        <thead><tr><th>Paramètre</th><th>Valeur</th></tr></thead>
        <tbody id="settings"></tbody>
    </table>
    <h2>Groupes</h2>
    <ul id="groups"></ul>
    <script src="/admin/configuration.js<%= JsVersion %>"></script>
</asp:Content>
