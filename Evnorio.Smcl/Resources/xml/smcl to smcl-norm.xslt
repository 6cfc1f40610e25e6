<?xml version="1.0" encoding="utf-8"?>
<!-- Raw SMCL form (no namespace, no ids, vocabularies named by VOC) to the normalized form (resource res://xml/smcl to smcl-norm.xslt). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:smcl="urn:schemas-evnorio-ru:smcl-normalized" xmlns="urn:schemas-evnorio-ru:smcl-normalized" exclude-result-prefixes="smcl">
	<xsl:param name="form-uri"/>
	<xsl:key name="voc" match="/ROOT/VOCABULARY" use="@NAME"/>

	<xsl:template match="/">
		<xsl:comment> normalized from <xsl:value-of select="$form-uri"/><xsl:text> </xsl:text></xsl:comment>
		<xsl:choose>
			<xsl:when test="ROOT/DOCUMENT"><xsl:apply-templates select="ROOT"/></xsl:when>
			<xsl:otherwise><xsl:apply-templates select="smcl:Error('raw form not recognized', *)"/></xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template match="ROOT">
		<ROOT id="{smcl:GenerateSequentialID()}">
			<xsl:apply-templates select="VOCABULARY"/>
			<xsl:apply-templates select="DOCUMENT"/>
		</ROOT>
	</xsl:template>

	<xsl:template match="VOCABULARY">
		<xsl:if test="generate-id(key('voc', @NAME)[1]) != generate-id()">
			<xsl:apply-templates select="smcl:Error('duplicate vocabulary', @NAME)"/>
		</xsl:if>
		<VOCABULARY id="{smcl:GenerateIDFromTraits('voc', @NAME)}">
			<xsl:copy-of select="@*[name() != 'id']"/>
			<xsl:apply-templates select="*"/>
		</VOCABULARY>
	</xsl:template>

	<xsl:template match="*">
		<xsl:element name="{local-name()}" namespace="urn:schemas-evnorio-ru:smcl-normalized">
			<xsl:attribute name="id"><xsl:value-of select="smcl:GenerateSequentialID()"/></xsl:attribute>
			<xsl:copy-of select="@*[name() != 'id' and name() != 'voc-ref']"/>
			<xsl:if test="@VOC">
				<xsl:attribute name="voc-ref"><xsl:value-of select="smcl:GenerateIDFromTraits('voc', @VOC)"/></xsl:attribute>
				<xsl:if test="not(key('voc', @VOC))">
					<xsl:apply-templates select="smcl:Error('unknown vocabulary', @VOC)"/>
				</xsl:if>
			</xsl:if>
			<xsl:apply-templates select="*"/>
		</xsl:element>
	</xsl:template>
</xsl:stylesheet>
