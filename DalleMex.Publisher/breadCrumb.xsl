<?xml version="1.0" encoding="utf-8"?>
<!-- The breadcrumb of a publication's pages (BreadCrumbXslTemplatePath): the SharePoint publisher writes it
     beside indexDB.xml with selectedPubId filled in. Applied to taxonomyDB.xml, it shows the menu levels
     that hold the publication, then the publication's title. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:variable name="selectedPubId"></xsl:variable>
  <xsl:template match="/">
    <div class="breadcrumb">
      <xsl:for-each select="(//Publication[@pub_id=$selectedPubId])[1]">
        <xsl:for-each select="ancestor::*[@id]"><xsl:value-of select="@id" /> &gt; </xsl:for-each>
        <a href="{@pubUrl}"><xsl:value-of select="PublicationTitle" /></a>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
