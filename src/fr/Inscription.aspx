<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Inscription.aspx.cs" Inherits="WebSite.Fr.Inscription" MasterPageFile="~/fr/MP.Master" Title="Créer un compte" %>
<%@ Register Src="~/uc/ucIdentification.ascx" TagPrefix="uc" TagName="Identification" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>Créer un compte</h1>
    <asp:ValidationSummary runat="server" />
    <div id="sectionCreate">
        <uc:Identification ID="ucIdentification1" runat="server" />
    </div>
    <asp:Button ID="cmdSave" runat="server" ClientIDMode="Static" Text="Créer mon compte" OnClick="cmdSave_Click" />
    <p><a href="Account.aspx">Mon compte</a></p>
    <%= Javascripts %>
</asp:Content>
