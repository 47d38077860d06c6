<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/{0}">
<html><head><title>Report</title></head>
<body style="font-family: Tahoma; font-size: 10pt">
{1}
{2}
</body></html>
</xsl:template>
</xsl:stylesheet>
