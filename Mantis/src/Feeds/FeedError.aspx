<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.Feeds.FeedError" %>
