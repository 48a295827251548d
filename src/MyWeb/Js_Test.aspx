<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Js_Test.aspx.cs" Inherits="MyWeb.Js_Test" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Contents</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>共<%= pcount %>条</p>
        <ul id="contents"></ul>
        <a href="?page=<%= page + 1 %>">下一页</a>
    </form>
    <script type="text/javascript">
        var contents = <%= JsonText %>;
        for (var i = 0; i < contents.length; i++) {
            var li = document.createElement("li");
            li.textContent = contents[i].Id + " " + contents[i].Title;
            document.getElementById("contents").appendChild(li);
        }
    </script>
</body>
</html>
