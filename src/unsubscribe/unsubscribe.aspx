<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="unsubscribe.aspx.cs" Inherits="WebSite.unsubscribe._default" MasterPageFile="~/fr/MP.Master" Title="Désabonnement" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Infolettre</h1>
</asp:Content>
