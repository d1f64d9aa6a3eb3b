<%@ Page Language="C#" AutoEventWireup="true" Inherits="Mantis.NarrowQuery" %>
