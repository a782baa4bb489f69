// The configuration editor's page (admin/ConfigurationPage.aspx): lists the settings and the groups it was given.
Object.keys(_settings).sort().forEach(function (key) {
    var tr = document.getElementById('settings').insertRow();
    tr.id = key;
    tr.insertCell().textContent = key;
    tr.insertCell().textContent = _settings[key] == null ? '' : _settings[key];
});
_groups.forEach(function (g) {
    document.getElementById('groups').appendChild(document.createElement('li')).textContent = g.Name;
});
