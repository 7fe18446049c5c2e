<%@ Page Language="C#" %>
<%@ Register TagPrefix="dm" Namespace="DalleMex.Administration.Web.Controls" Assembly="DalleMex.Administration.Web" %>
<html>
<head><title>DalleMex administration</title></head>
<body>
  <dm:Navigation runat="server" />
  <dm:Home runat="server" />
</body>
</html>
