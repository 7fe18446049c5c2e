<%@ Application Codebehind="Global.asax.cs" Inherits="HNS.Global" %>
