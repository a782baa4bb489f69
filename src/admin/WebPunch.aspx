<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebPunch.aspx.cs" Inherits="WebSite.Admin.PunchPage" MasterPageFile="~/admin/AdminMP.Master" Title="Feuilles de temps" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Feuilles de temps</h1>
    <uc:DateRangePicker ID="ucDateRangePicker" runat="server" />
    <div id="cmdAddOpenDialog" runat="server">
        <h2>Ajouter une période</h2>
        <p>Employé <asp:DropDownList ID="lstAddEmployee" runat="server" /></p>
        <p>Date <asp:TextBox ID="txtAddDate" runat="server" TextMode="Date" /></p>
        <p>De <asp:TextBox ID="txtAddFromHours" runat="server" Columns="2" /> h <asp:TextBox ID="txtAddFromMinutes" runat="server" Columns="2" />
           à <asp:TextBox ID="txtAddToHours" runat="server" Columns="2" /> h <asp:TextBox ID="txtAddToMinutes" runat="server" Columns="2" /></p>
        <p id="divStores" runat="server">Magasin <asp:DropDownList ID="lstStore" runat="server" /></p>
        <p><asp:Button ID="cmdAdd" runat="server" Text="Ajouter" OnClick="cmdAdd_Click" /></p>
    </div>
    <%= RenderReport() %>
    <h2>En ligne</h2>
    <pre id="currentlyOnline"></pre>
    <script>
        if (typeof _currentlyOnline !== 'undefined')
            document.getElementById('currentlyOnline').textContent = JSON.stringify(_currentlyOnline, null, 1);
    </script>
</asp:Content>
