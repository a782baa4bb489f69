<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreditNotesHistory.aspx.cs" Inherits="WebSite.Admin.CreditNotesHistory" MasterPageFile="~/admin/AdminMP.Master" Title="Notes de crédit" %>
<%@ Register Src="~/admin/ucDateRangePicker.ascx" TagPrefix="uc" TagName="DateRangePicker" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Historique des notes de crédit <asp:Literal ID="lblName" runat="server" /></h1>
    <uc:DateRangePicker ID="ucDatePicker" runat="server" />
</asp:Content>
