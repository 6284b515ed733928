<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="RegisterExternalLogin.aspx.cs" Inherits="CodeTriggerMultiWizard.Web.Account.RegisterExternalLogin" %>
