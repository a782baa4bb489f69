<%@ WebHandler Language="C#" Class="WebSite.Admin.AjaxProductsSales" %>
