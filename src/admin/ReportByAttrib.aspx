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
    </script>
    <script src="/stubs/GoogleCharts/loader.js"></script>
    <%= Result %>
</asp:Content>
