<%@ Application Codebehind="src/Global.asax.cs" Inherits="MELVABEX.MvcApplication" Language="C#" %>
