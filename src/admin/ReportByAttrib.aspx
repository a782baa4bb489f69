<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportByAttrib.aspx.cs" Inherits="WebSite.Admin.ReportByAttrib" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes par attribut" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Ventes et inventaire par valeur d'attribut</h1>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" />
    <asp:DropDownList ID="lstAttrib1" runat="server" />
    <asp:CheckBox ID="chkGroupByStore" runat="server" Text="Par magasin" />
    <asp:CheckBox ID="chkGroupByBrand" runat="server" Text="Par marque" />
    <asp:CheckBox ID="chkGroupByProductType" runat="server" Text="Par catégorie" />
    <button type="button" onclick="show()">Afficher</button>
    <script>
        function show() {
            var q = new URLSearchParams(location.search);
            q.set('attrib1', document.getElementById('<%= lstAttrib1.ClientID %>').value);
            [['group-by-store', '<%= chkGroupByStore.ClientID %>'], ['group-by-brand', '<%= chkGroupByBrand.ClientID %>'], ['group-by-category', '<%= chkGroupByProductType.ClientID %>']].forEach(function (c) {
                var box = document.getElementById(c[1]);
                q.set(c[0], box ? box.checked : false);
            });
            location.search = q.toString();
        }
        // Draws the charts the page writes as plain tables of their rows.
        var google = {
            charts: { setOnLoadCallback: function (draw) { document.addEventListener('DOMContentLoaded', draw); } },
            visualization: {
                arrayToDataTable: function (rows) { return { rows: rows, getNumberOfRows: function () { return rows.length - 1; } }; },
                BarChart: function (element) {
                    this.draw = function (data) {
                        var table = element.appendChild(document.createElement('table'));
                        data.rows.forEach(function (row) { var tr = table.insertRow(); row.forEach(function (v) { tr.insertCell().textContent = v; }); });
                    };
                }
            }
        };
    </script>
    <%= Result %>
</asp:Content>
