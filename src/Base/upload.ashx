<%@ WebHandler Language="C#" CodeBehind="upload.ashx.cs" Class="TORNEBEX.Base.upload" %>
