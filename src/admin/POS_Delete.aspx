<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="POS_Delete.aspx.cs" Inherits="WebSite.Admin.POS_Delete" MasterPageFile="~/admin/AdminMP.Master" Title="Supprimer un point de vente" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Supprimer un point de vente</h1>
    <p>Magasin <asp:DropDownList ID="lstStore" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStore_SelectedIndexChanged" /></p>
    <p>Point de vente à supprimer <asp:DropDownList ID="lstPosToDelete" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstPosToDelete_SelectedIndexChanged" /></p>
    <p>Le remplacer par <asp:DropDownList ID="lstPOSTOReplace" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstPOSTOReplace_SelectedIndexChanged" /></p>
    <p><asp:Button ID="cmdDelete" runat="server" Text="Supprimer" OnClick="cmdDelete_Click" /></p>
</asp:Content>
