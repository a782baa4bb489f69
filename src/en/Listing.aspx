<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../fr/ListingPage.cs" Inherits="WebSite.Fr.ListingPage" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Breadcrumb %>
    <h1><%: ListingTitle %></h1>
    <div class="listing-description"><%= Description %></div>
    <%= PromotionItems %>
    <div class="subcategories"><asp:Literal ID="subCategoryTemplate" runat="server"><a class="subcategory" href="{2}" {4}><img src="{3}" alt="" /><h2>{0}</h2><p>{1}</p></a></asp:Literal></div>
    <section id="sectionProducts" runat="server">
        <aside class="filters">
            <%= RenderRemoveFilters %>
            <%= RenderMenuForSubCategory %>
            <asp:Literal ID="lblFilters" runat="server"><div class="filter"><h3>{0}</h3><ul>{1}</ul></div></asp:Literal>
            <%= RenderFilterByPrice %>
        </aside>
        <div class="sorting-controls">
            <span class="listing-count"><%= ProductIndexStart %> - <%= ProductIndexEnd %> / <%= TotalProducts %></span>
            <select id="lstSorting" runat="server" onchange="var u = this.options[this.selectedIndex].getAttribute('data-url'); if (u) location = u;">
                <option value="Default">Relevance</option>
                <option value="PriceAsc">Price, low to high</option>
                <option value="PriceDesc">Price, high to low</option>
                <option value="Name">Name</option>
                <option value="Newest">Newest</option>
            </select>
        </div>
        <div class="products">
            <asp:Literal ID="productTemplate" runat="server"><div class="product" data-id="{0}"><a href="{4}"><h3>{1}</h3></a>{3}{5}<div class="product-price">{2}</div>{8}{9}{12}{13}{14}{19}{7}</div></asp:Literal>
        </div>
        <asp:Literal ID="templatePromotion" runat="server" Visible="false"><div class="product-promotion" title="{1}">{0}</div></asp:Literal>
        <asp:Literal ID="templateOutOfStock" runat="server" Visible="false"><div class="product-backorder">Special order</div></asp:Literal>
        <asp:Literal ID="templatePreOrder" runat="server" Visible="false"><div class="product-preorder">Available on {0}</div></asp:Literal>
        <asp:Literal ID="templateNew" runat="server" Visible="false"><div class="product-new">New</div></asp:Literal>
        <asp:Literal ID="templatePoint" runat="server" Visible="false"><div class="product-points">{0:c} in points</div></asp:Literal>
        <%= RenderPagination %>
    </section>
</asp:Content>
