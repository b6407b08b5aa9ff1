<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="TORNEBEX.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title><%= webtitle %></title>
</head>
<body class="login">
    <form id="form1" runat="server">
        <h1><%= SystemName %></h1>
        <p><label>用户名</label><asp:TextBox ID="UserName" runat="server" /></p>
        <p><label>密码</label><asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
        <p><label>验证码</label><asp:TextBox ID="CheckCode" runat="server" MaxLength="4" />
            <img id="imgCode" src="Anonymous/VerifyCode.ashx" alt="验证码" title="看不清，换一张" onclick="this.src='Anonymous/VerifyCode.ashx?'+Date.now()" /></p>
        <p><asp:Button ID="btnIn" runat="server" Text="登录" OnClick="btnIn_Click" /></p>
        <p class="error"><asp:Label ID="FailureText" runat="server" /></p>
    </form>
</body>
</html>
