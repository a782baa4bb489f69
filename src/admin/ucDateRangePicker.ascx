<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ucDateRangePicker.ascx.cs" Inherits="WebSite.Admin.ucDateRangePicker" %>
<div class="date-range">
    <label>Du <input type="date" name="from" value="<%: Request.QueryString["from"] %>" /></label>
    <label>au <input type="date" name="to" value="<%: Request.QueryString["to"] %>" /></label>
    <div id="divFilterByCategory" runat="server" visible="false">
        <label>Catégories <select id="lstCategories" runat="server" multiple="true"></select></label>
    </div>
    <div id="divFilterBrandOrSupplier" runat="server" visible="false">
        <label>Marque ou fournisseur <select id="lstBrands" runat="server"></select></label>
    </div>
    <button type="button" onclick="dateRangeGo(this.parentNode)">Afficher</button>
</div>
<script>
    function dateRangeGo(div) {
        var q = new URLSearchParams(location.search);
        q.set('from', div.querySelector('[name=from]').value);
        q.set('to', div.querySelector('[name=to]').value);
        var cats = div.querySelector('select[multiple]'), brand = div.querySelector('select:not([multiple])');
        if (cats) q.set('idCats', Array.prototype.filter.call(cats.options, function (o) { return o.selected && o.value; }).map(function (o) { return o.value; }).join(','));
        if (brand) { if (brand.value === '_') q.delete('idBrand'); else q.set('idBrand', brand.value); }
        location.search = q.toString();
    }
</script>
