<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OperationLog.aspx.cs" Inherits="TORNEBEX.SysLog.OperationLog" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>操作日志</title>
    <link rel="stylesheet" href="../Scripts/site.css" />
</head>
<body class="page">
    <h2>操作日志</h2>
    <form id="query">
        功能编号 <input name="funcid" size="10" />
        用户 <select name="uid"><option value="">全部</option></select>
        开始 <input type="date" name="start" />
        结束 <input type="date" name="end" />
        <button type="submit">查询</button>
    </form>
    <div id="msg"></div>
    <table id="grid" class="grid"></table>
    <script>
        var form = document.getElementById('query');
        fetch('../Base/LoadData.ashx?type=getcode&codeid=USER', { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (users) {
            users.forEach(function (u) { var o = form.uid.appendChild(document.createElement('option')); o.value = u.id; o.textContent = u.text; });
        });
        form.onsubmit = function (ev) {
            ev.preventDefault();
            fetch('OperationLogHandler.ashx?func=loglist&' + new URLSearchParams(new FormData(form)), { credentials: 'same-origin' })
                .then(function (r) { return r.json(); })
                .then(function (a) {
                    var table = document.getElementById('grid');
                    table.innerHTML = '';
                    document.getElementById('msg').textContent = a.success ? '' : a.info;
                    if (!a.success) return;
                    var cols = ['funcid', 'FunName', 'UserName', 'explain', 'ctime'];
                    var head = table.createTHead().insertRow();
                    ['功能编号', '功能', '用户', '说明', '时间'].forEach(function (t) { head.appendChild(document.createElement('th')).textContent = t; });
                    a.data.forEach(function (row) {
                        var tr = table.insertRow();
                        cols.forEach(function (c) { tr.insertCell().textContent = row[c]; });
                    });
                });
        };
    </script>
</body>
</html>
