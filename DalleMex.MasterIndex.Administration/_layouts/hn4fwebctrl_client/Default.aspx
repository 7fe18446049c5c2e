<%@ Page Language="C#" %>
<%@ Register Assembly="DalleMex.MasterIndex.Administration" Namespace="DalleMex.MasterIndex.Administration" TagPrefix="hn" %>
<html>
<head><title>Central navigation</title></head>
<body>
  <hn:CentralNavigation ID="navigation" runat="server" XmlManifestUrl="conf/CentralNavigationManifest.xml" />
  <p>Version <hn:HyperNovaPreReleaseVersioning ID="version" runat="server" /></p>
</body>
</html>
