<%@ Application Inherits="Mantis.Global" Language="C#" %>
