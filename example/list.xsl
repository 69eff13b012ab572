<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/Objects">
    <List>
      <xsl:for-each select="*">
        <Item type="{name()}" name="{@name}" />
      </xsl:for-each>
    </List>
  </xsl:template>
</xsl:stylesheet>
