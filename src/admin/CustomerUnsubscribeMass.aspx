<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CustomerUnsubscribeMass.aspx.cs" Inherits="WebSite.Admin.CustomerUnsubscribeMass" MasterPageFile="~/admin/AdminMP.Master" Title="Désabonnement en lot" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Désabonner de l'infolettre</h1>
    <p>Un courriel par ligne :</p>
    <asp:TextBox ID="txtEmail" runat="server" TextMode="MultiLine" Rows="15" Columns="60" />
    <p><asp:Button ID="cmdUnsubscribe" runat="server" Text="Désabonner" OnClick="cmdUnsubscribe_Click" /></p>
</asp:Content>
