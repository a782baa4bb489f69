<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GenerateData.aspx.cs" Inherits="WebSite.Admin.GenerateData" MasterPageFile="~/admin/AdminMP.Master" Title="Données de test" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Générer des données de test</h1>
    <p><asp:Button ID="cmdReceiveStock" runat="server" Text="Une réception de marchandise" OnClick="cmdReceiveStock_Click" />
       <asp:Button ID="cmdGenerateSale" runat="server" Text="Une vente" OnClick="cmdGenerateSale_Click" />
       <asp:Button ID="cmdGenerateCustomer" runat="server" Text="Un client" OnClick="cmdGenerateCustomer_Click" /></p>
    <p>Plusieurs jours : <code>GenerateData.aspx?NbDays=7&amp;NbSales=20&amp;NbReceiveStock=2</code></p>
</asp:Content>
