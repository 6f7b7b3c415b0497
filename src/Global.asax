<%@ Application Codebehind="Global.asax.cs" Inherits="MinoVex.MvcApplication" Language="C#" %>
