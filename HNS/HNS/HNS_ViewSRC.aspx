<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_ViewSRC.aspx.cs" Inherits="HNS.WebForms.HNS_ViewSRC" %>
