<%@ Application Codebehind="src/WebApiApplication.cs" Inherits="jalriren.webapi.WebApiApplication" Language="C#" %>
