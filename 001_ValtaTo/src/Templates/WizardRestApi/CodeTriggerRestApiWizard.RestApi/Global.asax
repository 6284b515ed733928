<%@ Application Codebehind="Global.asax.cs" Inherits="CodeTriggerRestApiWizard.RestApi.WebApiApplication" Language="C#" %>
