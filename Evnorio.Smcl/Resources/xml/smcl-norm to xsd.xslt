<?xml version="1.0" encoding="utf-8"?>
<!-- Normalized SMCL form to the XSD of its documents (resource res://xml/smcl-norm to xsd.xslt). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:smcl="urn:schemas-evnorio-ru:smcl-normalized" exclude-result-prefixes="smcl">
	<xsl:template match="/">
		<xs:schema targetNamespace="urn:schemas-evnorio-ru:smcl-document" elementFormDefault="qualified">
			<xsl:apply-templates select="smcl:ROOT/smcl:DOCUMENT"/>
			<xs:element name="vocabularies">
				<xs:complexType>
					<xs:sequence>
						<xsl:for-each select="smcl:ROOT/smcl:VOCABULARY/smcl:ENTRY/*">
							<xs:element name="{@id}" id="{@id}" minOccurs="0">
								<xs:simpleType><xs:restriction><xsl:call-template name="base"/></xs:restriction></xs:simpleType>
							</xs:element>
						</xsl:for-each>
					</xs:sequence>
				</xs:complexType>
			</xs:element>
		</xs:schema>
	</xsl:template>

	<xsl:template match="smcl:DOCUMENT">
		<xs:element name="{@NAME}" id="{@id}">
			<xs:complexType>
				<xs:sequence><xsl:apply-templates select="*"/></xs:sequence>
				<xs:attribute name="VERSION" type="xs:string" use="required" fixed="{@VERSION}"/>
				<xs:attribute name="DATACREATE" type="xs:date"/>
				<xs:attribute name="TITLE" type="xs:string"/>
				<xs:attribute name="GUID">
					<xs:simpleType><xs:restriction base="xs:string"><xs:pattern value="[0-9a-fA-F]{{8}}-[0-9a-fA-F]{{4}}-[0-9a-fA-F]{{4}}-[0-9a-fA-F]{{4}}-[0-9a-fA-F]{{12}}"/></xs:restriction></xs:simpleType>
				</xs:attribute>
			</xs:complexType>
		</xs:element>
	</xsl:template>

	<!-- Form nodes, classified by their schema type as the SOM does. -->
	<xsl:template match="*">
		<xsl:choose>
			<xsl:when test="smcl:IsSubclassOf(., 'SimpleNode')">
				<xs:element name="{@NAME}" id="{@id}" minOccurs="1">
					<xsl:if test="@FILLABILITY = 'OPTIONAL' or @FILLABILITY = 'PROHIBITED'"><xsl:attribute name="minOccurs">0</xsl:attribute></xsl:if>
					<xsl:if test="@DEFAULT"><xsl:attribute name="default"><xsl:value-of select="@DEFAULT"/></xsl:attribute></xsl:if>
					<xs:simpleType>
						<xs:restriction>
							<xsl:call-template name="base"/>
							<xsl:call-template name="facets"/>
						</xs:restriction>
					</xs:simpleType>
				</xs:element>
			</xsl:when>
			<xsl:when test="smcl:IsSubclassOf(., 'SequenceNode') or self::smcl:TABLE">
				<xs:element name="{@NAME}" id="{@id}" minOccurs="0">
					<xsl:if test="self::smcl:ARRAY"><xsl:attribute name="maxOccurs">unbounded</xsl:attribute></xsl:if>
					<xsl:if test="self::smcl:TABLE and @MAXOCCURS"><xsl:attribute name="maxOccurs"><xsl:value-of select="@MAXOCCURS"/></xsl:attribute></xsl:if>
					<xs:complexType><xs:sequence><xsl:apply-templates select="*"/></xs:sequence></xs:complexType>
				</xs:element>
			</xsl:when>
			<xsl:when test="smcl:IsSubclassOf(., 'ChoiceNode')">
				<xs:element name="{@NAME}" id="{@id}" minOccurs="0">
					<xs:complexType>
						<xs:sequence>
							<xsl:apply-templates select="*[1]"/>
							<xs:choice minOccurs="0"><xsl:apply-templates select="*[position() > 1]"/></xs:choice>
						</xs:sequence>
					</xs:complexType>
				</xs:element>
			</xsl:when>
			<xsl:otherwise><xsl:apply-templates select="smcl:Error('unsupported form element', .)"/></xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template name="base">
		<xsl:attribute name="base">
			<xsl:choose>
				<xsl:when test="self::smcl:INTEGER">xs:long</xsl:when>
				<xsl:when test="self::smcl:REAL">xs:decimal</xsl:when>
				<xsl:when test="self::smcl:DATE">xs:date</xsl:when>
				<xsl:when test="self::smcl:BOOLEAN">xs:boolean</xsl:when>
				<xsl:otherwise>xs:string</xsl:otherwise>
			</xsl:choose>
		</xsl:attribute>
	</xsl:template>

	<xsl:template name="facets">
		<xsl:choose>
			<xsl:when test="self::smcl:STRING and @SIZE"><xs:length value="{@SIZE}"/></xsl:when>
			<xsl:when test="self::smcl:STRING and @LENGTH"><xs:maxLength value="{@LENGTH}"/></xsl:when>
			<xsl:when test="self::smcl:INTEGER and @SIZE"><xs:totalDigits value="{@SIZE}"/></xsl:when>
			<xsl:when test="self::smcl:INTEGER and @LENGTH"><xs:totalDigits value="{@LENGTH}"/></xsl:when>
			<xsl:when test="self::smcl:REAL and @LENGTH"><xs:totalDigits value="{@LENGTH + sum(@DIMENTION)}"/></xsl:when>
		</xsl:choose>
		<xsl:if test="self::smcl:REAL and @DIMENTION"><xs:fractionDigits value="{@DIMENTION}"/></xsl:if>
		<xsl:if test="self::smcl:STRING and @PATTERN"><xs:pattern value="{@PATTERN}"/></xsl:if>
		<xsl:if test="@MINVAL"><xs:minInclusive value="{@MINVAL}"/></xsl:if>
		<xsl:if test="@MAXVAL"><xs:maxInclusive value="{@MAXVAL}"/></xsl:if>
	</xsl:template>
</xsl:stylesheet>
