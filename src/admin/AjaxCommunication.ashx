<%@ WebHandler Language="C#" Class="WebSite.Admin.AjaxCommunication" %>
