<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Contest.aspx.cs" Inherits="WebSite.Admin.Contest" MasterPageFile="~/admin/AdminMP.Master" Title="Concours" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Concours</h1>
    <p>Participants : <span id="nbContest"><%= NbCustomerContest %></span></p>
    <p><asp:Button ID="cmdContest" runat="server" Text="Tirer un gagnant" OnClick="cmdContest_Click" />
       <asp:Button ID="cmdNewContest" runat="server" Text="Nouveau concours" OnClick="cmdNewContest_Click" /></p>
</asp:Content>
