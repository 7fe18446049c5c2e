<%@ WebService Language="C#" Class="Stamper" %>
