<%@ WebService Language="C#" Class="Mantis.ScriptingWebServices" %>
