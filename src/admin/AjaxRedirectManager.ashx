<%@ WebHandler Language="C#" Class="WebSite.Admin.AjaxRedirectManager" %>
