<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Employees.aspx.cs" Inherits="WebSite.Admin.report.Employees" MasterPageFile="~/admin/AdminMP.Master" Title="Rapport des employés" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Rapport des employés</h1>
</asp:Content>
