<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="MyWeb._Default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>Contents</title>
</head>
<body>
    <form id="form1" runat="server">
        <script type="text/javascript">var contents = <%= JsonText %>;</script>
    </form>
</body>
</html>
