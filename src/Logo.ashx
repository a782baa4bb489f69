<%@ WebHandler Language="C#" Class="WebSite.Logo" %>
