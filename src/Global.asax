<%@ Application Codebehind="Global.asax.cs" Inherits="WebSite.Global" Language="C#" %>
