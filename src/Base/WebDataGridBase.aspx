<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebDataGridBase.aspx.cs" Inherits="TORNEBEX.Base.WebDataGridBase" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%= PageTitle %></title>
    <link rel="stylesheet" href="../Scripts/site.css" />
    <script src="../Scripts/grid.js"></script>
</head>
<body class="page">
    <h2><%= PageTitle %></h2>
    <div id="toolbar" class="toolbar"></div>
    <div id="columns">显示列：</div>
    <div id="msg"></div>
    <table id="grid" class="grid"></table>
    <div id="dlg" hidden></div>
    <script>gridInit('<%= FuncId %>', '<%= DataGridTable %>', <%= DataGridToolBar %>, <%= DataGridColumns %>);</script>
</body>
</html>
