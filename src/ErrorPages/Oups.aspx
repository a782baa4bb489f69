<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Oups.aspx.cs" Inherits="WebSite.ErrorPages.Oups" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Oups</title>
</head>
<body>
    <h1>Oups!</h1>
    <p>Une erreur est survenue. / An error occurred. <a href="/">Accueil / Home</a></p>
</body>
</html>
