<%@ Application Codebehind="Global.asax.cs" Inherits="CodeTriggerMultiWizard.Web.Global" Language="C#" %>
