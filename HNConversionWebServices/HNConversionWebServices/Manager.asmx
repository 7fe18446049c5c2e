<%@ WebService Language="C#" Class="Manager" %>
