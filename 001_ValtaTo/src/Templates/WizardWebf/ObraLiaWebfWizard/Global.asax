<%@ Application Codebehind="Global.asax.cs" Inherits="ObraLiaWebfWizard.Global" Language="C#" %>
