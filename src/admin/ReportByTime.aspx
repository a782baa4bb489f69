<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportByTime.aspx.cs" Inherits="WebSite.Admin.ReportByTime" MasterPageFile="~/admin/AdminMP.Master" Title="Ventes par heure" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Clients et ventes par demi-heure</h1>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" FilterByCategory="true" />
    <asp:DropDownList ID="lstStore" runat="server" onchange="setQuery('store', this.value)" />
    <asp:RadioButton ID="radSalesPerHours" runat="server" GroupName="view" Text="Moyenne par semaine" onclick="setQuery('viewTotal', 'false')" />
    <asp:RadioButton ID="radSalesTotal" runat="server" GroupName="view" Text="Total" onclick="setQuery('viewTotal', 'true')" />
    <script>
        function setQuery(key, value) { var q = new URLSearchParams(location.search); q.set(key, value); location.search = q.toString(); }
    </script>
    <script src="/stubs/GoogleCharts/loader.js"></script>
    <%= Result %>
</asp:Content>
