<?xml version="1.0" encoding="utf-8"?>
<!-- A list view (the HnListViewUtil object model) as bulleted text: each row links to its file and shows its values. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:lv="HnListViewUtil" exclude-result-prefixes="lv">
  <xsl:output method="html" indent="no" />
  <xsl:param name="ItemLimit" select="0" />
  <xsl:param name="ItemStyle" />
  <xsl:template match="/lv:HnListViewUtil">
    <ul class="hnListView {$ItemStyle}" title="{@DisplayName}">
      <xsl:for-each select="lv:Rows/lv:HnLViewRow[$ItemLimit &lt; 1 or position() &lt;= $ItemLimit]">
        <li>
          <a href="{@FileUrl}">
            <xsl:for-each select="lv:RowValues/lv:HnLViewRowValue">
              <xsl:if test="position() &gt; 1"> - </xsl:if>
              <xsl:value-of select="lv:Parts/lv:HnLViewRowValuePart[1]" />
            </xsl:for-each>
          </a>
        </li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
