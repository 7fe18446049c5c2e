<%@ WebService Language="C#" Class="HNKTConversionWebService" %>
