<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Versions.aspx.cs" Inherits="WebSite.Admin.Versions" MasterPageFile="~/admin/AdminMP.Master" Title="Versions" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Versions</h1>
    <p>Changements de la caisse depuis la version <b><%: Request.QueryString["from"] %></b>.</p>
</asp:Content>
