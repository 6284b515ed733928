<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="OpenAuthProviders.ascx.cs" Inherits="CodeTriggerMultiWizard.Web.Account.OpenAuthProviders" %>
