<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="TORNEBEX.Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%= webtitle %></title>
    <link rel="stylesheet" href="Scripts/site.css" />
</head>
<body class="main">
    <div id="top"><b><%= top %></b><span><%= UserName %> | <a href="Login.aspx">退出</a></span></div>
    <div id="menu"></div>
    <iframe id="main" name="main"></iframe>
    <script>
        // Each module of the role's menu with its forms; a form opens its URL in the frame.
        var menus = <%= strMenus %>;
        var nav = document.getElementById('menu');
        menus.forEach(function (m) {
            var h = document.createElement('h3');
            h.textContent = m.title;
            var ul = document.createElement('ul');
            m.children.forEach(function (c) {
                var a = document.createElement('a');
                a.textContent = c.title;
                a.href = c.path;
                a.target = 'main';
                ul.appendChild(document.createElement('li')).appendChild(a);
            });
            nav.appendChild(h);
            nav.appendChild(ul);
        });
    </script>
</body>
</html>
