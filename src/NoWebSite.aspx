<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="NoWebSite.aspx.cs" Inherits="WebSite.NoWebSite" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Site web</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Ce commerce n'a pas de boutique en ligne. / This store has no online shop.</p>
    </form>
</body>
</html>
