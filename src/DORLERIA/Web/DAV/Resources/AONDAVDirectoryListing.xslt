<?xml version="1.0" encoding="utf-8"?>
<!-- The DAV server's folder listing (GET of a collection): the folder's change set as an HTML page.
     BaseURI is the folder's path, Segments the breadcrumb (dorleria:4322 header/segment elements). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:cs="quasadex:dorleria" xmlns:h="dorleria:4322" exclude-result-prefixes="cs h">
  <xsl:output method="html" />
  <xsl:param name="BaseURI" />
  <xsl:param name="Segments" />
  <xsl:param name="Resources" />
  <xsl:template match="/">
    <html>
      <head><meta charset="utf-8" /><title><xsl:value-of select="$BaseURI" /></title></head>
      <body>
        <h1>
          <xsl:for-each select="$Segments/h:segment">
            <a href="{@href}"><xsl:value-of select="." /></a><xsl:text> / </xsl:text>
          </xsl:for-each>
        </h1>
        <table>
          <tr><th>Name</th><th>Kind</th><th>Size</th></tr>
          <xsl:for-each select="cs:cs/cs:e">
            <tr>
              <td><a href="{$BaseURI}{@n}"><xsl:value-of select="@n" /></a></td>
              <td><xsl:value-of select="@k" /></td>
              <td><xsl:value-of select="cs:c/cs:stream/@size" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
