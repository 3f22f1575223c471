<%@ Application Codebehind="Global.asax.cs" Inherits="services.mvc.file.WebApiApplication" Language="C#" %>
