<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CustomersSummary.aspx.cs" Inherits="WebSite.Admin.report.CustomersSummary" MasterPageFile="~/admin/AdminMP.Master" Title="Sommaire des clients" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Sommaire des clients</h1>
    <p>Du <%: Request.QueryString["from"] %> au <%: Request.QueryString["to"] %></p>
</asp:Content>
