<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="IList_Test.aspx.cs" Inherits="MyWeb.IList_Test" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Contents</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>共<%= pcount %>条</p>
        <ul>
            <% foreach (var item in list) { %>
            <li><%= item.Id %> <%= HttpUtility.HtmlEncode(item.Title) %></li>
            <% } %>
        </ul>
        <a href="?page=<%= page + 1 %>">下一页</a>
    </form>
</body>
</html>
