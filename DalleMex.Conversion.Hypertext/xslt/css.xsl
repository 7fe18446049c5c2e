<?xml version="1.0" encoding="utf-8"?>
<!-- EPUB stylesheet of one hnxml topic: its styles as CSS classes. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="hnxml.xslt"/>
  <xsl:output method="text" encoding="utf-8"/>

  <xsl:template match="/">
    <xsl:apply-templates select="topic/styles" mode="css"/>
  </xsl:template>
</xsl:stylesheet>
