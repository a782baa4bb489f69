<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../_404.aspx.cs" Inherits="WebSite._404" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Page introuvable / Page not found</title>
</head>
<body>
    <h1>Page introuvable</h1>
    <p>Page not found. <a href="/">Accueil / Home</a></p>
</body>
</html>
