<%@ WebHandler Language="C#" Class="WebSite.Admin.AjaxComputers" %>
