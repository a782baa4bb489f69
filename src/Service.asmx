<%@ WebService Language="C#" Class="Service" %>
