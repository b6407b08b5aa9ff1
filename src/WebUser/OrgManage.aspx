<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OrgManage.aspx.cs" Inherits="TORNEBEX.WebUser.OrgManage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>组织机构</title>
    <link rel="stylesheet" href="../Scripts/site.css" />
    <script src="../Scripts/grid.js"></script>
</head>
<body class="page">
    <h2>组织机构</h2>
    <div id="toolbar" class="toolbar"></div>
    <div id="columns">显示列：</div>
    <div id="msg"></div>
    <table id="grid" class="grid"></table>
    <div id="dlg" hidden></div>
    <script>
        // The organisation function's grid options (toolbar, columns, gridtype, rightNum) come by script.
        gridGet('/Base/LoadData.ashx?type=pageoptions&funcid=900030').then(function (text) {
            var o = eval('(' + text + ')');
            gridInit('900030', 'T_Org', o.toolbar, o.columns);
        });
    </script>
</body>
</html>
