<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="POS_VoirList.aspx.cs" Inherits="WebSite.Fr.POS_VoirList" MasterPageFile="~/fr/MP.Master" Title="Liste de souhaits" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <style>.wishlist-item .bought { display: none } .wishlist-item.productBought .bought { display: inline }</style>
    <h1><%: Title %></h1>
    <div id="divEmptyList" runat="server" visible="false">Cette liste est vide.</div>
    <%-- the template stays unfilled when no list has the code --%>
    <div class="wishlist"<%= templateWishList.Text.Contains("{0}") ? " hidden" : "" %>>
        <asp:Literal ID="templateWishList" runat="server"><div class="wishlist-item {2}" data-id="{7}">
            <a href="{5}"><img src="{1}" alt="" /></a>
            <div class="brand">{3}</div>
            <a href="{5}">{0}</a> {4}
            <span class="bought" data-bought="{6}">Déjà offert à {8}</span>
        </div></asp:Literal>
    </div>
</asp:Content>
