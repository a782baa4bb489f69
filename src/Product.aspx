<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Product.aspx.cs" Inherits="WebSite.ProductPage" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <nav class="breadcrumb"><%= Breadcrumb %></nav>
    <div class="product">
        <div class="product-images">
            <img id="imgPicturePrimary" src="<%= PictureUrl %>" alt="<%= ProductTitle %>" />
            <div class="product-images-small"><asp:Literal ID="templateSmallImages" runat="server" Text='<img class="product-image-small" src="/i/{0}.jpg" alt="{1}" onerror="this.remove()" />' /></div>
            <asp:Literal ID="templateImages" runat="server" />
            <asp:Literal ID="templateImages2" runat="server" />
            <%= Videos %>
        </div>
        <div class="product-detail">
            <h1 class="product-title"><%= ProductTitle %></h1>
            <div id="divManufacturer" runat="server" class="product-brand"><asp:Literal ID="lblManufacturer" runat="server" /></div>
            <div class="product-category"><%= CategoryPrimary %></div>
            <div class="product-code"><%= ProductCode %></div>
            <div class="product-price"><%= Price %></div>
            <span id="lblPromotionDetail" runat="server" visible="false" class="product-promotion-detail"></span>
            <asp:Literal ID="templatePromotion" runat="server" Visible="false" Text='<div class="product-promotion"><b>{0}</b> {1} <span class="promotion-until">{2}</span></div>' />
            <asp:Literal ID="templatePromotionSolde" runat="server" Visible="false" Text='<div class="product-promotion-sale">{0}</div>' />
            <asp:Literal ID="templatePromotionLiquidation" runat="server" Visible="false" Text='<div class="product-promotion-liquidation">{0}</div>' />
            <asp:Literal ID="templatePreOrder" runat="server" Visible="false" Text='<div class="product-preorder">{0}</div>' />
            <asp:Literal ID="templatePreOrder2" runat="server" Visible="false" />
            <asp:Literal ID="templateNew" runat="server" Visible="false" Text='<div class="product-new">Nouveau</div>' />
            <%= CombinedProductChoice %>
            <div id="divAmount" runat="server" visible="false"><label>Montant <input type="number" id="txtAmount" min="1" step="1" /></label></div>
            <div class="product-add-to-cart">
                <span id="cmdAddToCart" runat="server" class="button" role="button">Ajouter au panier</span>
                <asp:Label ID="lblOutOfStock" runat="server" CssClass="product-out-of-stock" />
            </div>
            <ul class="product-availability"><%= Availability %></ul>
            <div class="product-attributes"><%= RenderAttributAssigned %></div>
            <%= Descriptions %>
            <div id="sharePInterest" runat="server"></div>
            <div id="shareFaceBook" runat="server"></div>
        </div>
    </div>
    <div class="product-suggestions">
        <asp:Literal ID="templateSuggestion" runat="server" Text='<div class="suggestion"><a href="{5}"><img src="{1}" alt="{6}" /> {0}</a> <a class="suggestion-brand" href="{3}">{2}</a> {4:c}</div>' />
    </div>
</asp:Content>
