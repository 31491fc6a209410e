<?xml version="1.0" encoding="utf-8"?>
<!-- stand-in for the phone's markup compile: writes the partial class of a XAML with x:Class -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text"/>
  <xsl:param name="file"/>
  <xsl:param name="assembly"/>

  <xsl:template match="/">
    <xsl:for-each select="*[@x:Class]">
      <xsl:text>using System.Windows;&#10;using System.Windows.Controls;&#10;&#10;namespace </xsl:text>
      <xsl:call-template name="before-last-dot"><xsl:with-param name="s" select="@x:Class"/></xsl:call-template>
      <xsl:text>&#10;{&#10;    public partial class </xsl:text>
      <xsl:call-template name="after-last-dot"><xsl:with-param name="s" select="@x:Class"/></xsl:call-template>
      <xsl:text>&#10;    {&#10;</xsl:text>
      <xsl:for-each select="//*[@x:Name][not(ancestor::*[local-name() = 'DataTemplate'])]">
        <xsl:text>        internal </xsl:text><xsl:call-template name="type"/><xsl:value-of select="' '"/><xsl:value-of select="@x:Name"/><xsl:text>;&#10;</xsl:text>
      </xsl:for-each>
      <xsl:text>&#10;        public void InitializeComponent()&#10;        {&#10;            Application.LoadComponent(this, new System.Uri("/</xsl:text>
      <xsl:value-of select="$assembly"/><xsl:text>;component/</xsl:text><xsl:value-of select="$file"/>
      <xsl:text>", System.UriKind.Relative));&#10;</xsl:text>
      <xsl:for-each select="//*[@x:Name][not(ancestor::*[local-name() = 'DataTemplate'])]">
        <xsl:text>            this.</xsl:text><xsl:value-of select="@x:Name"/><xsl:text> = (</xsl:text><xsl:call-template name="type"/>
        <xsl:text>)this.FindName("</xsl:text><xsl:value-of select="@x:Name"/><xsl:text>");&#10;</xsl:text>
      </xsl:for-each>
      <xsl:text>        }&#10;    }&#10;}&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>

  <!-- an element of a clr-namespace by its full name, one of the default namespace through the usings -->
  <xsl:template name="type">
    <xsl:if test="starts-with(namespace-uri(), 'clr-namespace:')">
      <xsl:text>global::</xsl:text>
      <xsl:value-of select="substring-before(concat(substring-after(namespace-uri(), 'clr-namespace:'), ';'), ';')"/>
      <xsl:text>.</xsl:text>
    </xsl:if>
    <xsl:value-of select="local-name()"/>
  </xsl:template>

  <xsl:template name="before-last-dot">
    <xsl:param name="s"/>
    <xsl:value-of select="substring-before($s, '.')"/>
    <xsl:if test="contains(substring-after($s, '.'), '.')">
      <xsl:text>.</xsl:text>
      <xsl:call-template name="before-last-dot"><xsl:with-param name="s" select="substring-after($s, '.')"/></xsl:call-template>
    </xsl:if>
  </xsl:template>

  <xsl:template name="after-last-dot">
    <xsl:param name="s"/>
    <xsl:choose>
      <xsl:when test="contains($s, '.')">
        <xsl:call-template name="after-last-dot"><xsl:with-param name="s" select="substring-after($s, '.')"/></xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$s"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
