<?xml version="1.0"?>
<!-- Shows the check entries of the configuration (CheckInfoXml) as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <table class="CheckInfo">
      <xsl:for-each select="//entry">
        <tr class="{@type}"><td><xsl:value-of select="ancestor::entries[1]/@source" /></td>
          <td><xsl:value-of select="@type" /></td><td><xsl:value-of select="@message" /></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
