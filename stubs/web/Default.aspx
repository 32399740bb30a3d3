<%@ Page Language="C#" %>
<%-- Stand-in for the maker's installed web application: its start page. --%>
<html>
<body>
<p>Drarador application running in <%= Server.MapPath("~") %></p>
</body>
</html>
