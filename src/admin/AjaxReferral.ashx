<%@ WebHandler Language="C#" CodeBehind="AjaxReferral.ashx.cs" Class="WebSite.Admin.AjaxReferral" %>
