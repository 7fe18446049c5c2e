<%@ Page Language="C#" %>
<%@ Register TagPrefix="dm" Namespace="DalleMex.Administration.Web.Controls" Assembly="DalleMex.Administration.Web" %>
<html>
<head><title>Master configuration file</title></head>
<body>
  <dm:Navigation runat="server" />
  <dm:IframeApplicationWrapper runat="server" ApplicationToWrap="MasterConfigurationFile" />
</body>
</html>
