<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>
  <xsl:template match="/notice">
    <html>
      <head>
        <title><xsl:value-of select="title"/></title>
        <script>alert('script');</script>
      </head>
      <body onload="alert('onload')">
        <h1 onfocusin="alert('onfocusin')"><xsl:value-of select="title"/></h1>
        <p><xsl:value-of select="to"/></p>
        <xsl:for-each select="records/record">
          <p><xsl:value-of select="month"/>: <xsl:value-of select="amount"/> 円</p>
        </xsl:for-each>
        <p><a href="{link}">お問い合わせ</a> <a href="javascript:alert('link')">印刷</a></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
