<%@ Page Language="C#" %>
<%@ Register TagPrefix="dm" Namespace="DalleMex.Administration.Web.Controls" Assembly="DalleMex.Administration.Web" %>
<html>
<head><title>Field mapping files</title></head>
<body>
  <dm:Navigation runat="server" />
  <dm:IframeApplicationWrapper runat="server" ApplicationToWrap="FieldMappingFile" />
</body>
</html>
