<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebSite.Fr.emails.GenericPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <p><a href="<%= WebSite %>"><img src="<%= Logo %>" alt="<%: CompanyName %>" /></a></p>
    <%= EmailContent %>
    <p><%: CompanyName %> — <a href="<%= WebSite %>"><%: WebSite %></a></p>
</body>
</html>
