<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReportPage.cs" Inherits="WebSite.Admin.ReportPage" MasterPageFile="~/admin/AdminMP.Master" Title="Rapport" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <style>.hidden { display: none; } .up { color: #090; } .down { color: #c00; } .cashier.err { color: #c00; }</style>
</asp:Content>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1><%: Page.Title %></h1>
    <p>
        <a href="ReportPage.aspx?type=Day">Jour</a> |
        <a href="ReportPage.aspx?type=Week">Semaine</a> |
        <a href="ReportPage.aspx?type=Month">Mois</a> |
        <a href="ReportPage.aspx?type=Year">Année</a> |
        <a href="ReportPage.aspx?type=Range">Période</a>
    </p>
    <p><a id="lnkPrevious" runat="server">&lt; Précédent</a> <a id="lnkNext" runat="server">Suivant &gt;</a></p>
    <uc:DateRangePicker ID="ucDateRangePicker1" runat="server" />
    <label>Groupe de clients <asp:DropDownList ID="lstGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstGroup_SelectedIndexChanged" /></label>
    <div id="divFilterBySalesType" runat="server">
        <label>Ventes <asp:DropDownList ID="lstReportScope" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstReportScope_SelectedIndexChanged">
            <asp:ListItem Text="Toutes" Value="All" />
            <asp:ListItem Text="En magasin" Value="Store" />
            <asp:ListItem Text="Sur le web" Value="Web" />
        </asp:DropDownList></label>
    </div>
    <div id="divWeekSetting" runat="server" visible="false">
        <label>Début de la semaine <asp:DropDownList ID="lstStartOfWeek" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lblStartOfWeek_SelectedIndexChanged">
            <asp:ListItem Text="dimanche" Value="0" />
            <asp:ListItem Text="lundi" Value="1" />
            <asp:ListItem Text="mardi" Value="2" />
            <asp:ListItem Text="mercredi" Value="3" />
            <asp:ListItem Text="jeudi" Value="4" />
            <asp:ListItem Text="vendredi" Value="5" />
            <asp:ListItem Text="samedi" Value="6" />
        </asp:DropDownList></label>
    </div>
    <%= RenderReports() %>
    <script>
        function showHideSubData(cssClass) {
            document.querySelectorAll('.' + cssClass).forEach(function (row) { row.classList.toggle('hidden'); });
        }
    </script>
</asp:Content>
