<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BarCodeDupliquer.aspx.cs" Inherits="WebSite.Admin.BarCodeDupliquer" MasterPageFile="~/admin/AdminMP.Master" Title="Produits en double" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Produits en double</h1>
    <p>Par <a href="BarCodeDupliquer.aspx">code à barre</a> · <a href="BarCodeDupliquer.aspx?by=code">code</a> · <a href="BarCodeDupliquer.aspx?by=title">titre</a></p>
    <%= Data %>
</asp:Content>
