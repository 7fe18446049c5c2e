<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="HNConfiguration._Default" %>
<html><head><title>DalleMex Configuration</title></head>
<body><form id="Form1" runat="server"></form></body></html>
