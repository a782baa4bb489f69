<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GiftReinitialize.aspx.cs" Inherits="WebSite.Admin.GiftReinitialize" MasterPageFile="~/admin/AdminMP.Master" Title="Ré-initialiser une carte cadeau" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ré-initialiser une carte cadeau</h1>
    <p>Scanner la carte : <asp:TextBox ID="txtCardNumber" runat="server" AutoPostBack="true" OnTextChanged="txtCardNumber_TextChanged" autofocus="autofocus" /></p>
</asp:Content>
