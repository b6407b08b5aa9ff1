<%@ Application Codebehind="Global.asax.cs" Inherits="TORNEBEX.Global" Language="C#" %>
