<?xml version="1.0" encoding="utf-8"?>
<!-- EPUB content document of one hnxml topic: the hypertext page in the XHTML namespace, with the
     topic's stylesheet css/topic-<multiNum>.css, images from images/ and internal links resolved
     through the references list that HNCreateEPubTask puts in front of the topic. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:msxsl="urn:schemas-microsoft-com:xslt" exclude-result-prefixes="msxsl">
  <xsl:import href="hnxml.xslt"/>
  <xsl:output method="xml" encoding="utf-8" indent="no"/>

  <xsl:template match="/">
    <xsl:variable name="page"><xsl:apply-templates select="topic"/></xsl:variable>
    <xsl:apply-templates select="msxsl:node-set($page)/*" mode="xhtml"/>
  </xsl:template>

  <xsl:template match="*" mode="xhtml">
    <xsl:element name="{local-name()}" namespace="http://www.w3.org/1999/xhtml">
      <xsl:copy-of select="@*"/>
      <xsl:apply-templates mode="xhtml"/>
    </xsl:element>
  </xsl:template>

  <xsl:template name="head">
    <link rel="stylesheet" type="text/css" href="css/topic-{/topic/@multiNum}.css"/>
  </xsl:template>

  <xsl:template name="image-folder">images/</xsl:template>

  <xsl:template name="href">
    <xsl:choose>
      <xsl:when test="@type='internal'"><xsl:value-of select="/topic/references/topic[@id=current()/@ref]/@ref"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="@ref"/></xsl:otherwise>
    </xsl:choose>
    <xsl:if test="@bookmark"><xsl:value-of select="concat('#', @bookmark)"/></xsl:if>
  </xsl:template>
</xsl:stylesheet>
