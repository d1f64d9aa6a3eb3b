<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.GetAttachment" %>
