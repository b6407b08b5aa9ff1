<%@ WebHandler Language="C#" CodeBehind="OperationLogHandler.ashx.cs" Class="TORNEBEX.SysLog.OperationLogHandler" %>
