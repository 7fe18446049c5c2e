<%@ WebService Language="C#" Class="DalleMex.Administration.Web.ContentIndexService" %>
