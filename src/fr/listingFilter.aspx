<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="listingFilter.aspx.cs" Inherits="WebSite.Fr.ListingFilter" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
</asp:Content>
