<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="generic.aspx.cs" Inherits="WebSite.Fr.GenericPage" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Pos.Shared.Translation.Render(this) %>
    <h1><%: Data.Title %></h1>
    <div class="generic-content"><%= Data.Content.Text %></div>
</asp:Content>
