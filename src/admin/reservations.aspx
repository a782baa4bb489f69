<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="reservations.aspx.cs" Inherits="WebSite.Admin.reservations" MasterPageFile="~/admin/AdminMP.Master" Title="Réservations" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Réservations</h1>
</asp:Content>
