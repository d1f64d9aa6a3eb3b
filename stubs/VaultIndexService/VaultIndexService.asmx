<%@ WebService Language="C#" Class="VaultIndexServiceStub.VaultIndexService" %>
