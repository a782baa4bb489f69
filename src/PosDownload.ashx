<%@ WebHandler Language="C#" Class="WebSite.PosDownload" %>
