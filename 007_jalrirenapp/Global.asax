<%@ Application Codebehind="src/MvcApplication.cs" Inherits="jalriren.app.MvcApplication" Language="C#" %>
