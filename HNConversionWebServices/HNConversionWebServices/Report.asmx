<%@ WebService Language="C#" Class="Report" %>
