<%@ Application Codebehind="Global.asax.cs" Inherits="MyWeb.MvcApplication" Language="C#" %>
