<%@ Page Language="C#" %>
<html>
<head><title>Inventarie</title></head>
<body>
    <h1>Inventarie</h1>
    <a href="Devices.aspx?ref=Start.aspx">Utrustningar</a>
</body>
</html>
