<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="NotificationsByCustomer.aspx.cs" Inherits="WebSite.Admin.report.NotificationsByCustomer" MasterPageFile="~/admin/AdminMP.Master" Title="Notifications par client" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Notifications par client</h1>
</asp:Content>
