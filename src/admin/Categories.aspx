<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Categories.aspx.cs" Inherits="WebSite.Admin.Categories" MasterPageFile="~/admin/AdminMP.Master" Title="Catégories" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Catégories</h1>
</asp:Content>
