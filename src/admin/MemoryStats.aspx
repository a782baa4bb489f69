<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MemoryStats.aspx.cs" Inherits="WebSite.Admin.MemoryStats" %>
<!DOCTYPE html>
<html lang="fr">
<head runat="server">
    <meta charset="utf-8" />
    <title>Mémoire</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Mémoire</h1>
    </form>
</body>
</html>
