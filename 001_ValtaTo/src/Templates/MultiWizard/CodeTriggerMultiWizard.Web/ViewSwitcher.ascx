<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ViewSwitcher.ascx.cs" Inherits="CodeTriggerMultiWizard.Web.ViewSwitcher" %>
