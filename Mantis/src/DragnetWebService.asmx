<%@ WebService Language="C#" Class="Mantis.DragnetWebService" %>
