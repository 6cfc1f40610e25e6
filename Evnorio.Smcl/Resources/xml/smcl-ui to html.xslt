<?xml version="1.0" encoding="utf-8"?>
<!-- SMCL layout XML to one HTML page (resource res://xml/smcl-ui to html.xslt). The output goes to an
     XmlTextWriter, so xsl:output is ignored and no element that HTML cannot close itself is left empty.
     Enum attributes come as numbers (TableType 0 Layout, 1 Explicit, 2 Summary; HorizontalBorder flags
     1 Top, 2 Bottom) or as names. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ui="urn:schemas-evnorio-ru:smcl-ui-layout" xmlns:smcl="urn:schemas-evnorio-ru:smcl-normalized" exclude-result-prefixes="ui smcl">
	<xsl:param name="table-layout" select="'fixed'"/>
	<xsl:param name="css-style"/>
	<xsl:param name="editable" select="'false'"/>
	<xsl:param name="hyphenation-mode" select="'BreakAfterEachCharacter'"/>
	<xsl:strip-space elements="*"/>

	<xsl:template match="/">
		<html>
			<head>
				<meta charset="utf-8"/>
				<title><xsl:value-of select="ui:layout/@Title"/>&#160;</title>
				<style type="text/css">
body { <xsl:value-of select="$css-style"/> }
table.smcl { border-collapse: collapse; table-layout: <xsl:value-of select="$table-layout"/>; }
td, th { vertical-align: top; padding: 1px 4px; }
th { font-weight: normal; font-style: italic; }
table.Explicit td, table.Summary td, table.Summary th { border: 1px solid; }
table.Explicit td { border-top-style: none; border-bottom-style: none; }
table.Explicit td.bt { border-top-style: solid; }
table.Explicit td.bb { border-bottom-style: solid; }
div.caption, caption, td.caption { font-weight: bold; margin: 0.4em 0; text-align: left; }
span.title { margin-right: 0.5em; }
span.value { text-decoration: underline; }
table.Explicit input[type=text] { width: 95%; }
</style>
			</head>
			<body><xsl:apply-templates select="ui:layout"/></body>
		</html>
	</xsl:template>

	<xsl:template match="ui:table" mode="type">
		<xsl:choose>
			<xsl:when test="@TableType = 1 or @TableType = 'Explicit'">Explicit</xsl:when>
			<xsl:when test="@TableType = 2 or @TableType = 'Summary'">Summary</xsl:when>
			<xsl:otherwise>Layout</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template match="ui:layout">
		<div class="layout">
			<xsl:if test="@Title != ''"><div class="caption"><xsl:value-of select="@Title"/></div></xsl:if>
			<xsl:apply-templates select="ui:table"/>
			<xsl:if test="not(@Title != '' or ui:table)">&#160;</xsl:if>
		</div>
	</xsl:template>

	<xsl:template match="ui:table">
		<xsl:variable name="type"><xsl:apply-templates select="." mode="type"/></xsl:variable>
		<table class="smcl {$type}">
			<xsl:attribute name="style">
				<xsl:text>width:</xsl:text>
				<xsl:choose><xsl:when test="@Width &gt; 0"><xsl:value-of select="@Width"/></xsl:when><xsl:otherwise>100</xsl:otherwise></xsl:choose>
				<xsl:text>%</xsl:text>
				<xsl:if test="@PageBreak = 'true'">; page-break-after: always</xsl:if>
			</xsl:attribute>
			<xsl:if test="$type = 'Explicit' and ui:row[1]/@Title != ''"><caption><xsl:value-of select="ui:row[1]/@Title"/></caption></xsl:if>
			<xsl:apply-templates select="ui:row">
				<xsl:with-param name="type" select="string($type)"/>
			</xsl:apply-templates>
		</table>
	</xsl:template>

	<xsl:template match="ui:row">
		<xsl:param name="type"/>
		<xsl:if test="$type = 'Explicit' and @Title != '' and preceding-sibling::ui:row and not(@Title = preceding-sibling::ui:row[1]/@Title)">
			<tr><td class="caption" colspan="{count(ui:cell[not(@ColSpan &gt; 1)]) + sum(ui:cell[@ColSpan &gt; 1]/@ColSpan)}"><xsl:value-of select="@Title"/></td></tr>
		</xsl:if>
		<tr>
			<xsl:choose>
				<xsl:when test="$type = 'Summary' and not(preceding-sibling::ui:row) and ui:cell">
					<xsl:for-each select="ui:cell"><th><xsl:value-of select="@Title"/><xsl:if test="not(@Title != '')">&#160;</xsl:if></th></xsl:for-each>
				</xsl:when>
				<xsl:when test="ui:cell">
					<xsl:apply-templates select="ui:cell">
						<xsl:with-param name="type" select="$type"/>
					</xsl:apply-templates>
				</xsl:when>
				<xsl:otherwise><td><xsl:value-of select="@Title"/><xsl:if test="not(@Title != '')">&#160;</xsl:if></td></xsl:otherwise>
			</xsl:choose>
		</tr>
		<xsl:if test="@PaddingBottom &gt; 0">
			<tr><td style="height:{@PaddingBottom * 1.2}em">&#160;</td></tr>
		</xsl:if>
	</xsl:template>

	<xsl:template match="ui:cell">
		<xsl:param name="type"/>
		<xsl:variable name="top" select="@HorizontalBorder = 1 or @HorizontalBorder = 3 or contains(@HorizontalBorder, 'Top')"/>
		<xsl:variable name="bottom" select="@HorizontalBorder = 2 or @HorizontalBorder = 3 or contains(@HorizontalBorder, 'Bottom')"/>
		<td>
			<xsl:if test="@ColSpan &gt; 1"><xsl:attribute name="colspan"><xsl:value-of select="@ColSpan"/></xsl:attribute></xsl:if>
			<xsl:if test="@Width &gt; 0 and ../../@Width &gt; 0">
				<xsl:attribute name="style">width:<xsl:value-of select="floor(@Width * 100 div ../../@Width)"/>%</xsl:attribute>
			</xsl:if>
			<xsl:if test="$top or $bottom">
				<xsl:attribute name="class">
					<xsl:if test="$top">bt </xsl:if>
					<xsl:if test="$bottom">bb</xsl:if>
				</xsl:attribute>
			</xsl:if>
			<xsl:choose>
				<xsl:when test="ui:layout"><xsl:apply-templates select="ui:layout"/></xsl:when>
				<xsl:otherwise>
					<xsl:if test="@Title != ''">
						<span class="title">
							<xsl:choose>
								<xsl:when test="$type = 'Explicit' and $hyphenation-mode != 'None'"><xsl:value-of select="smcl:Hyphenate(string(@Title))"/></xsl:when>
								<xsl:otherwise><xsl:value-of select="@Title"/></xsl:otherwise>
							</xsl:choose>
						</span>
					</xsl:if>
					<xsl:if test="@ValueClsType"><xsl:call-template name="value"/></xsl:if>
					<xsl:if test="not(@Title != '' or @ValueClsType)">&#160;</xsl:if>
				</xsl:otherwise>
			</xsl:choose>
		</td>
	</xsl:template>

	<xsl:template name="value">
		<xsl:variable name="v" select="string(text())"/>
		<xsl:choose>
			<xsl:when test="$editable = 'true' and @ValueClsType = 'Boolean' and $v = 'True'"><input type="checkbox" checked="checked"/></xsl:when>
			<xsl:when test="$editable = 'true' and @ValueClsType = 'Boolean'"><input type="checkbox"/></xsl:when>
			<xsl:when test="$editable = 'true'"><input type="text" value="{$v}"/></xsl:when>
			<xsl:when test="@ValueClsType = 'Boolean' and $v = 'True'"><span class="value">[X]</span></xsl:when>
			<xsl:when test="@ValueClsType = 'Boolean'"><span class="value">[&#160;]</span></xsl:when>
			<xsl:otherwise><span class="value"><xsl:value-of select="$v"/><xsl:if test="$v = ''">&#160;</xsl:if></span></xsl:otherwise>
		</xsl:choose>
	</xsl:template>
</xsl:stylesheet>
