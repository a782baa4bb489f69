<%@ WebHandler Language="C#" Class="WebSite.Admin.FileUpload" %>
