<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ListingPage2.aspx.cs" Inherits="WebSite.Fr.ListingPage2" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <nav class="breadcrumb" id="listingBreadcrumb"></nav>
    <h1 id="listingTitle"></h1>
    <div class="listing-description"><%= Description %></div>
    <%= PromotionItems %>
    <div class="subcategories"><asp:Literal ID="subCategoryTemplate" runat="server"><a class="subcategory" href="{2}" {4}><img src="{3}" alt="" /><h2>{0}</h2><p>{1}</p></a></asp:Literal></div>
    <aside class="filters">
        <%= RenderRemoveFilters %>
        <%= RenderMenuForSubCategory %>
        <%= FiltersActive %>
        <%= RenderFilterByPrice %>
    </aside>
    <div class="sorting-controls">
        <span class="listing-count" id="listingCount"></span>
        <select id="lstSorting" runat="server" onchange="var u = this.options[this.selectedIndex].getAttribute('data-url'); if (u) location = u;">
            <option value="Default">Pertinence</option>
            <option value="PriceAsc">Prix croissant</option>
            <option value="PriceDesc">Prix décroissant</option>
            <option value="Name">Nom</option>
            <option value="Newest">Nouveautés</option>
        </select>
    </div>
    <div class="products" id="listingProducts"></div>
    <%= RenderPagination %>
    <%= Pos.Shared.Translation.Render(this) %>
    <script>
        (function () {
            if (typeof _listing === 'undefined') return;
            function el(tag, text, attrs) { var e = document.createElement(tag); if (text != null) e.textContent = text; for (var k in attrs || {}) e.setAttribute(k, attrs[k]); return e; }
            document.getElementById('listingTitle').textContent = _listing.Title;
            (_listing.Breadcrumb || []).forEach(function (l) { var b = document.getElementById('listingBreadcrumb'); b.appendChild(el('a', l.c, { href: l.a })); b.appendChild(document.createTextNode(' > ')); });
            if (_listing.Paging) document.getElementById('listingCount').textContent = _listing.Paging.ProductIndexStart + ' - ' + _listing.Paging.ProductIndexLast + ' / ' + _listing.Paging.ProductIndexTotal;
            (_listing.Products || []).forEach(function (p) {
                var d = el('div', null, { 'class': 'product', 'data-id': p.Id });
                var a = el('a', null, { href: p.Url });
                if (p.UrlImage) a.appendChild(el('img', null, { src: p.UrlImage, alt: p.Title }));
                a.appendChild(el('h3', p.Title));
                d.appendChild(a);
                if (p.Brand) d.appendChild(el('div', p.Brand, { 'class': 'product-brand' }));
                d.appendChild(el('div', p.Promo ? p.Promo.Price.toFixed(2) + ' $ (' + p.Price.toFixed(2) + ' $)' : p.Price.toFixed(2) + ' $', { 'class': 'product-price' }));
                if (p.InStock === false) d.appendChild(el('div', _texts.OutOfStock, { 'class': 'product-out-of-stock' }));
                if (p.CanBeAddedToCart) { var b = el('button', null, { type: 'button', onclick: 'addToCart(' + p.Id + ', this)' }); b.textContent = '+'; d.appendChild(b); }
                document.getElementById('listingProducts').appendChild(d);
            });
        })();
    </script>
</asp:Content>
