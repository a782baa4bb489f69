<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CopyProductsBetweenDatabase.aspx.cs" Inherits="WebSite.Admin.CopyProductsBetweenDatabase" MasterPageFile="~/admin/AdminMP.Master" Title="Copier des produits entre bases de données" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Copier des produits entre bases de données</h1>
</asp:Content>
