<?xml version="1.0" encoding="utf-8"?>
<!-- The hypertext format's stylesheet: one hnxml topic to one HTML page. Styles become CSS classes,
     images are taken from "files/" (where the publication moves hnxml/res), internal links point at
     "<topic unid>.htm". content.xsl imports it for EPUB. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no"/>

  <xsl:template match="/topic">
    <html>
      <head>
        <title><xsl:value-of select="@heading"/></title>
        <xsl:call-template name="head"/>
      </head>
      <body><xsl:apply-templates select="content/node()"/></body>
    </html>
  </xsl:template>

  <xsl:template name="head">
    <style type="text/css"><xsl:apply-templates select="styles" mode="css"/></style>
  </xsl:template>

  <!-- CSS of the styles; cell styles nested in a table style are left to the cells' own classes. -->
  <xsl:template match="styles" mode="css">
    <xsl:for-each select="style">
      <xsl:value-of select="concat('.', @styleId, ' {')"/>
      <xsl:call-template name="css"/>
      <xsl:text>}&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>

  <!-- The formatting attributes of the current element as CSS declarations. -->
  <xsl:template name="css">
    <xsl:for-each select="@*">
      <xsl:variable name="n" select="local-name()"/>
      <xsl:variable name="p">
        <xsl:choose>
          <xsl:when test="$n='marginLeft'">margin-left</xsl:when>
          <xsl:when test="$n='marginTop'">margin-top</xsl:when>
          <xsl:when test="$n='marginRight'">margin-right</xsl:when>
          <xsl:when test="$n='marginBottom'">margin-bottom</xsl:when>
          <xsl:when test="$n='paddingLeft'">padding-left</xsl:when>
          <xsl:when test="$n='paddingTop'">padding-top</xsl:when>
          <xsl:when test="$n='paddingRight'">padding-right</xsl:when>
          <xsl:when test="$n='paddingBottom'">padding-bottom</xsl:when>
          <xsl:when test="$n='border' or $n='charBorder'">border</xsl:when>
          <xsl:when test="$n='borderLeft' or $n='charBorderLeft'">border-left</xsl:when>
          <xsl:when test="$n='borderTop' or $n='charBorderTop'">border-top</xsl:when>
          <xsl:when test="$n='borderRight' or $n='charBorderRight'">border-right</xsl:when>
          <xsl:when test="$n='borderBottom' or $n='charBorderBottom'">border-bottom</xsl:when>
          <xsl:when test="$n='indent'">text-indent</xsl:when>
          <xsl:when test="$n='lineHeight'">line-height</xsl:when>
          <xsl:when test="$n='align'">text-align</xsl:when>
          <xsl:when test="$n='backgroundColor' or $n='charBackgroundColor'">background-color</xsl:when>
          <xsl:when test="$n='foregroundColor'">color</xsl:when>
          <xsl:when test="$n='fontName'">font-family</xsl:when>
          <xsl:when test="$n='fontSize'">font-size</xsl:when>
          <xsl:when test="$n='bold'">font-weight</xsl:when>
          <xsl:when test="$n='italic'">font-style</xsl:when>
          <xsl:when test="$n='underline' or $n='strike'">text-decoration</xsl:when>
          <xsl:when test="$n='vAlign'">vertical-align</xsl:when>
          <xsl:when test="$n='caps'">text-transform</xsl:when>
          <xsl:when test="$n='smallCaps'">font-variant</xsl:when>
          <xsl:when test="$n='hidden'">display</xsl:when>
          <xsl:when test="$n='width' and name(..)!='column'">width</xsl:when>
        </xsl:choose>
      </xsl:variable>
      <xsl:variable name="v">
        <xsl:choose>
          <xsl:when test="$n='bold'"><xsl:if test=".='1'">bold</xsl:if><xsl:if test=".!='1'">normal</xsl:if></xsl:when>
          <xsl:when test="$n='italic'"><xsl:if test=".='1'">italic</xsl:if><xsl:if test=".!='1'">normal</xsl:if></xsl:when>
          <xsl:when test="$n='underline'"><xsl:if test=".!='none'">underline</xsl:if><xsl:if test=".='none'">none</xsl:if></xsl:when>
          <xsl:when test="$n='strike'"><xsl:if test=".='1'">line-through</xsl:if></xsl:when>
          <xsl:when test="$n='caps'"><xsl:if test=".='1'">uppercase</xsl:if></xsl:when>
          <xsl:when test="$n='smallCaps'"><xsl:if test=".='1'">small-caps</xsl:if></xsl:when>
          <xsl:when test="$n='hidden'"><xsl:if test=".='1'">none</xsl:if></xsl:when>
          <xsl:when test="$n='fontName'">'<xsl:value-of select="."/>'</xsl:when>
          <xsl:when test="$n='align' and .='both'">justify</xsl:when>
          <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
        </xsl:choose>
      </xsl:variable>
      <xsl:if test="$p != '' and $v != ''"><xsl:value-of select="concat($p, ':', $v, ';')"/></xsl:if>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="para">
    <p class="{@class}"><xsl:apply-templates/><xsl:if test="@isEmpty='1'">&#160;</xsl:if></p>
  </xsl:template>

  <xsl:template match="char">
    <span class="{@class}"><xsl:attribute name="style"><xsl:call-template name="css"/></xsl:attribute><xsl:apply-templates/></span>
  </xsl:template>

  <xsl:template match="list">
    <ul class="{@class}" style="list-style:none"><xsl:apply-templates select="item"/></ul>
  </xsl:template>

  <xsl:template match="item">
    <li><xsl:apply-templates/></li>
  </xsl:template>

  <xsl:template match="bullet">
    <span class="bullet"><xsl:value-of select="@text"/><xsl:text> </xsl:text></span>
  </xsl:template>

  <xsl:template match="table">
    <table class="{@class}" style="border-collapse:collapse">
      <xsl:for-each select="columns/column"><col style="width:{@width}"/></xsl:for-each>
      <xsl:apply-templates select="row"/>
    </table>
  </xsl:template>

  <xsl:template match="row">
    <tr><xsl:apply-templates select="cell"/></tr>
  </xsl:template>

  <xsl:template match="cell">
    <td class="{@class}">
      <xsl:if test="@colSpan"><xsl:attribute name="colspan"><xsl:value-of select="@colSpan"/></xsl:attribute></xsl:if>
      <xsl:if test="@rowSpan and @rowSpan!='continue'"><xsl:attribute name="rowspan"><xsl:value-of select="@rowSpan"/></xsl:attribute></xsl:if>
      <xsl:apply-templates/>
    </td>
  </xsl:template>

  <xsl:template match="image">
    <img alt="{@alt}">
      <xsl:attribute name="src"><xsl:call-template name="image-folder"/><xsl:value-of select="@source"/></xsl:attribute>
      <xsl:if test="@width"><xsl:attribute name="width"><xsl:value-of select="@width"/></xsl:attribute></xsl:if>
      <xsl:if test="@height"><xsl:attribute name="height"><xsl:value-of select="@height"/></xsl:attribute></xsl:if>
    </img>
  </xsl:template>

  <xsl:template name="image-folder">files/</xsl:template>

  <xsl:template match="link">
    <a>
      <xsl:attribute name="href"><xsl:call-template name="href"/></xsl:attribute>
      <xsl:if test="@target"><xsl:attribute name="target"><xsl:value-of select="@target"/></xsl:attribute></xsl:if>
      <xsl:if test="@screentip"><xsl:attribute name="title"><xsl:value-of select="@screentip"/></xsl:attribute></xsl:if>
      <xsl:apply-templates/>
    </a>
  </xsl:template>

  <!-- An internal link names the target topic's unid; an external one its address. -->
  <xsl:template name="href">
    <xsl:choose>
      <xsl:when test="@type='internal' and @ref!=''"><xsl:value-of select="concat(@ref, '.htm')"/></xsl:when>
      <xsl:when test="@type!='internal'"><xsl:value-of select="@ref"/></xsl:when>
    </xsl:choose>
    <xsl:if test="@bookmark"><xsl:value-of select="concat('#', @bookmark)"/></xsl:if>
  </xsl:template>

  <xsl:template match="bookmark[@pos='start']">
    <a name="{@name}" id="{@name}"/>
  </xsl:template>

  <xsl:template match="symbol[@special='br' or @special='softBr']"><br/></xsl:template>
  <xsl:template match="symbol[@special='tab']"><xsl:text>&#160;&#160;&#160;&#160;</xsl:text></xsl:template>
  <xsl:template match="symbol[@special='noBreakHyphen']">&#8209;</xsl:template>
  <xsl:template match="symbol[@special='softHyphen']">&#173;</xsl:template>
  <xsl:template match="symbol"/>

  <xsl:template match="footnote">
    <sup><a href="#{@id}"><xsl:apply-templates/></a></sup>
  </xsl:template>

  <xsl:template match="content[@type='footnote']">
    <div class="footnote" id="{@id}"><xsl:apply-templates/></div>
  </xsl:template>

  <xsl:template match="bookmark|index|comment|content[@type='comment']"/>
</xsl:stylesheet>
