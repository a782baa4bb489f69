<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="HomePage.aspx.cs" Inherits="WebSite.HomePage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title><%= Pos.Shared.Settings.Current.WebSite %></title>
    <%= RenderScripts %>
</head>
<body>
    <h1><%= Pos.Shared.Translation.GetText("Contact") %></h1>
    <div id="contact"></div>
    <script>
        document.getElementById('contact').innerText = [_texts.Address, _texts.OpenHours, _texts.OpenHoursExceptions].join(' · ');
    </script>
    <%= FacebookMessenger %>
</body>
</html>
