<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="StickerEditorPage.aspx.cs" Inherits="WebSite.Admin.StickerEditor.StickerEditorPage" MasterPageFile="~/admin/AdminMP.Master" Title="Étiquettes" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Pos.Shared.Translation.Render(this) %>
    <h1>Étiquettes</h1>
    <h2>Étiquettes</h2><ul id="stickers"></ul>
    <h2>Attributs</h2><ul id="attribs"></ul>
    <h2>Champs</h2><ul id="fields"></ul>
    <h2>Groupes</h2><ul id="groups"></ul>
    <h2>Unités</h2><ul id="bulkUnits"></ul>
    <h2>Taxes</h2><ul id="taxes"></ul>
    <%= StickerEditorJs %>
</asp:Content>
