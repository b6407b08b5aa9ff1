<%@ WebHandler Language="C#" CodeBehind="VerifyCode.ashx.cs" Class="TORNEBEX.Anonymous.VerifyCode" %>
