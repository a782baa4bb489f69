// The sticker designer's data: the stickers (the default one marked), the attributes, text fields, groups, bulk units and taxes a sticker may show.
(function () {
    function list(id, items, text) {
        var ul = document.getElementById(id);
        items.forEach(function (item) { ul.appendChild(document.createElement('li')).textContent = text(item); });
    }
    list('stickers', _stickers, function (s) { return '#' + s.Id + ' ' + (s.Name || '') + (s.Id === _IdStickerDefault ? ' (par défaut)' : ''); });
    list('attribs', _attribs, function (a) { return a.NameFr; });
    list('fields', ['TextField1', 'TextField2', 'TextField3'], function (k) { return _texts[k]; });
    list('groups', _groups, function (g) { return g.v; });
    list('bulkUnits', _bulkUnitInfos, function (u) { return u.Name; });
    list('taxes', _taxes, function (t) { return t.TaxCode + ' ' + t.Name; });
})();
