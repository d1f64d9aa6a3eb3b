<%@ Page Language="C#" AutoEventWireup="true" Inherits="Mantis.GetSavedResults" %>
<form id="form1" runat="server"></form>
