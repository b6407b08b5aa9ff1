<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebUpdatePwd.aspx.cs" Inherits="TORNEBEX.WebUser.WebUpdatePwd" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>修改密码</title>
    <link id="sysTheme" runat="server" rel="stylesheet" href="../Scripts/site.css" />
</head>
<body class="page">
    <h2>修改密码</h2>
    <form id="pwdForm">
        <p><label>原密码 <input type="password" name="oldpwd" /></label></p>
        <p><label>新密码 <input type="password" name="pwd" /></label></p>
        <p><label>确认密码 <input type="password" name="rpwd" /></label></p>
        <p><label>验证码 <input type="text" name="textValidateCode" maxlength="4" /></label>
            <img id="imgCode" src="../Anonymous/VerifyCode.ashx" alt="验证码" onclick="this.src='../Anonymous/VerifyCode.ashx?'+Date.now()" /></p>
        <p><button type="submit">保存</button></p>
        <div id="msg"></div>
    </form>
    <script>
        var form = document.getElementById('pwdForm');
        form.onsubmit = function (ev) {
            ev.preventDefault();
            fetch('../Base/SaveData.ashx?type=form_modipwd', { method: 'POST', credentials: 'same-origin', body: new URLSearchParams(new FormData(form)) })
                .then(function (r) { return r.text(); })
                .then(function (text) {
                    document.getElementById('msg').textContent = text.charAt(0) === '{' ? JSON.parse(text).info : text;
                    document.getElementById('imgCode').click();
                });
        };
    </script>
</body>
</html>
