<%@ Page Language="C#" %>
<%@ Register TagPrefix="jalvarix" Namespace="jalvarix" Assembly="ImgScratcher" %>
<html>
<head>
	<title>ImgScratcher example</title>
	<script src="stubs/ie-dom.js"></script>
</head>
<body>
	<p>Move the mouse over the picture to scratch it.</p>
	<jalvarix:ImgScratcher id="Scratcher" runat="server"
		CoverImage="cover.svg" HiddenImage="hidden.svg" URLHiddenImage="hidden.svg"
		Top="60" Left="20" Width="240" Height="160" Slices="8" />
</body>
</html>
