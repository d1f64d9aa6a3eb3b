<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.BugTrackingFeed" %>
