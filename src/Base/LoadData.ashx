<%@ WebHandler Language="C#" CodeBehind="LoadData.ashx.cs" Class="TORNEBEX.Base.LoadData" %>
