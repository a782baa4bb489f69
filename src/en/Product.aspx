<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../ProductPage2.aspx.cs" Inherits="WebSite.ProductPage2" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <%= Pos.Shared.Translation.Render(this) %>
    <nav id="breadcrumb" class="breadcrumb"></nav>
    <div class="product">
        <div class="product-images">
            <img id="imgPicturePrimary" alt="<%= ProductTitle %>" />
            <div class="product-images-small"><asp:Literal ID="templateSmallImages" runat="server" Text='<img class="product-image-small" src="/i/{0}.jpg" alt="{1}" onerror="this.remove()" />' /></div>
            <div id="videos"></div>
        </div>
        <div class="product-detail">
            <h1 class="product-title"><%= ProductTitle %></h1>
            <div class="product-brand"><%= Brand %></div>
            <div class="product-code"><%= ProductCode %></div>
            <div class="product-price"><%= Price %></div>
            <asp:Literal ID="templatePromotion" runat="server" Visible="false" Text='<div class="product-promotion"><b>{0}</b> {1} <span class="promotion-until">{2}</span></div>' />
            <asp:Literal ID="templatePromotionSolde" runat="server" Visible="false" Text='<div class="product-promotion-sale">{0}</div>' />
            <asp:Literal ID="templatePromotionLiquidation" runat="server" Visible="false" Text='<div class="product-promotion-liquidation">{0}</div>' />
            <asp:Literal ID="templatePreOrder" runat="server" Visible="false" Text='<div class="product-preorder">{0}</div>' />
            <asp:Literal ID="templatePreOrder2" runat="server" Visible="false" />
            <asp:Literal ID="templateNew" runat="server" Visible="false" Text='<div class="product-new">New</div>' />
            <div id="variants"></div>
            <div id="divAmount" runat="server" visible="false"><label>Amount <input type="number" id="txtAmount" min="1" step="1" /></label></div>
            <div class="product-add-to-cart">
                <button type="button" id="cmdAddToCart" style="display: none"></button>
                <asp:Label ID="lblOutOfStock" runat="server" CssClass="product-out-of-stock" />
            </div>
            <ul class="product-availability"><%= Availability %></ul>
            <div class="product-attributes"><%= RenderAttributAssigned %></div>
            <%= Descriptions %>
            <div id="sharePInterest" runat="server"></div>
            <div id="shareFaceBook" runat="server"></div>
        </div>
    </div>
    <div id="suggestions" class="product-suggestions"></div>
    <script>
        (function () {
            var texts = typeof _texts !== "undefined" ? _texts : {};
            function esc(s) { return String(s == null ? "" : s).replace(/[&<>"]/g, function (c) { return { "&": "&amp;", "<": "&lt;", ">": "&gt;", '"': "&quot;" }[c]; }); }
            function money(v) { return Number(v).toLocaleString(document.documentElement.lang === "en" ? "en-CA" : "fr-CA", { style: "currency", currency: "CAD" }); }
            function $(id) { return document.getElementById(id); }
            var p = typeof _productData !== "undefined" ? _productData : null;
            if (!p) return;
            if (typeof _listing !== "undefined" && _listing.Breadcrumb) {
                $("breadcrumb").innerHTML = _listing.Breadcrumb.map(function (l) { return '<a href="' + esc(l.a) + '">' + esc(l.c) + "</a>"; }).join(" &gt; ");
            }
            if (p.UrlImage) $("imgPicturePrimary").src = p.UrlImage;
            if (typeof _videos !== "undefined") $("videos").innerHTML = _videos;
            if (p.Promo) {
                document.querySelector(".product-price").insertAdjacentHTML("beforeend", '<div class="product-promo-price">' + esc(p.Promo.DescriptionShort || p.Promo.Description || "") + " : " + money(p.Promo.Price) + (p.Promo.ValidTo ? " (" + esc(texts.PromotionUntil || "") + " " + esc(p.Promo.ValidTo) + ")" : "") + "</div>");
            }
            if (p.CannotBeShipped) document.querySelector(".product-add-to-cart").insertAdjacentHTML("beforebegin", '<div class="cannot-be-shipped">' + esc(texts.CannotBeShipped) + "</div>");
            var button = $("cmdAddToCart");
            if (p.CanBeAddedToCart) {
                button.textContent = texts.AddToCart || "Ajouter au panier";
                button.style.display = "";
                button.onclick = function () { addToCart(p.Id, this, !p.InStock); };
                if (!p.InStock) button.title = "<%= HttpUtility.JavaScriptStringEncode(Pos.Shared.InternetOrder.OutOfStockText) %>";
            }
            if (typeof attribs !== "undefined" && typeof products !== "undefined") {
                var html = attribs.map(function (a) {
                    return '<div class="variant-attribute"><b>' + esc(a.Title) + "</b> " + a.Values.map(function (v) {
                        var match = products.filter(function (m) { return m.Attrib[a.Id] === v.Id; })[0];
                        var current = typeof product !== "undefined" && product.Attrib[a.Id] === v.Id;
                        return match ? '<a class="variant-value' + (current ? " selected" : "") + '" href="' + esc(match.Url) + '">' + esc(v.Text) + "</a>" : "";
                    }).join(" ") + "</div>";
                }).join("");
                html += "<table class=\"variants\">" + products.map(function (m) {
                    return '<tr><td><a href="' + esc(m.Url) + '">' + esc(m.Title) + "</a></td><td>" + money(m.PriceDiscount || m.Price) + "</td><td>" + (m.InStock > 0 ? esc(texts.InStock || "") + " (" + m.InStock + ")" : "") +
                        "</td><td>" + (m.CanBeAddedToCart ? '<button type="button" onclick="addToCart(' + m.Id + ', this, ' + (m.InStock > 0 ? "false" : "true") + ')">' + esc(texts.AddToCart || "Ajouter au panier") + "</button>" : "") + "</td></tr>";
                }).join("") + "</table>";
                $("variants").innerHTML = html;
            }
            if (typeof _suggestions !== "undefined" && _suggestions.length) {
                $("suggestions").innerHTML = "<h2>Suggestions</h2>" + _suggestions.map(function (s) {
                    return '<div class="suggestion"><a href="' + esc(s.Url) + '">' + (s.UrlImage ? '<img src="' + esc(s.UrlImage) + '" alt="" /> ' : "") + esc(s.Title) + "</a> " + money(s.Promo ? s.Promo.Price : s.Price) + "</div>";
                }).join("");
            }
        })();
    </script>
</asp:Content>
