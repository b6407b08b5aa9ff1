<%@ WebHandler Language="C#" CodeBehind="SaveData.ashx.cs" Class="TORNEBEX.Base.SaveData" %>
