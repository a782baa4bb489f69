<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MailChimpAdmin.aspx.cs" Inherits="WebSite.Admin.MailChimpAdmin" MasterPageFile="~/admin/AdminMP.Master" Title="MailChimp" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <h1>MailChimp</h1>
    <p>Clé d'API <asp:TextBox ID="txtApiKey" runat="server" /> <asp:Button ID="cmdTest" runat="server" Text="Tester" OnClick="cmdTest_Click" /></p>
    <div id="divLists" runat="server" visible="false">
        <p>Liste <asp:DropDownList ID="lstList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstList_SelectedIndexChanged" /></p>
        <div id="divCompare" runat="server" visible="false">
            <p><span id="lblOblelorCount" runat="server"></span></p>
            <p>Membres de la liste <span id="lblListName" runat="server"></span> : <span id="lblMailChimpCount" runat="server"></span></p>
            <p><asp:Button ID="cmdTransferToMailChimp" runat="server" Text="Envoyer les abonnés à MailChimp" OnClick="cmdTransferToMailChimp_Click" />
               <asp:Button ID="cmdSyncUnsubscribe" runat="server" Text="Retirer les désabonnés de MailChimp" OnClick="cmdSyncUnsubscribe_Click" /></p>
        </div>
    </div>
</asp:Content>
