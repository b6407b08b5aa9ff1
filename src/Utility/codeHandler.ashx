<%@ WebHandler Language="C#" CodeBehind="codeHandler.ashx.cs" Class="TORNEBEX.Utility.codeHandler" %>
