<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="WebSite.Fr._default" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
<div class="container">
<%= HomePageModules %>
<asp:Literal ID="productTemplateNew" runat="server"><div class="col-6 col-md-3 product product-{0}">{5}<a class="product-title" href="{4}">{11}</a>{3}{2}{8}{9}{12}{13}{14}{7}</div></asp:Literal>
<asp:Literal ID="productTemplateStars" runat="server"><div class="col-6 col-md-3 product product-star product-{0}">{5}<a class="product-title" href="{4}">{11}</a>{3}{2}{8}{9}{12}{13}{14}{7}</div></asp:Literal>
<asp:Literal ID="templatePromotion" runat="server" Visible="false"><div class="product-promotion" title="{1}">{0}</div></asp:Literal>
<asp:Literal ID="templateOutOfStock" runat="server" Visible="false"><div class="product-back-order">En rupture de stock</div></asp:Literal>
<asp:Literal ID="templatePreOrder" runat="server" Visible="false"><div class="product-pre-order">Précommande : disponible le {0}</div></asp:Literal>
<asp:Literal ID="lblPubs" runat="server" />
<asp:Literal ID="lblPubs2" runat="server" />
</div>
<script>
    // The banners of the home page (_homepageBanners) go in the elements of class homepage-banners of the banner template (setting _homepageBanners).
    document.addEventListener('DOMContentLoaded', function () {
        if (typeof _homepageBanners === 'undefined') return;
        var lang = document.documentElement.lang === 'en' ? 'En' : 'Fr';
        document.querySelectorAll('.homepage-banners').forEach(function (place) {
            _homepageBanners.forEach(function (b) {
                var media = document.createElement(b.IsImage ? 'img' : 'video');
                media.src = b.ImageUrl;
                media.title = b.Title && b.Title[lang] || '';
                if (!b.IsImage) { media.autoplay = media.muted = media.loop = true; }
                var a = document.createElement('a');
                a.href = b.Url || '#';
                if (b.IsOpenNewTab) a.target = '_blank';
                a.appendChild(media);
                place.appendChild(a);
            });
        });
    });
</script>
</asp:Content>
