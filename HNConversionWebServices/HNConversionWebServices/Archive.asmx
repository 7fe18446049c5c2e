<%@ WebService Language="C#" Class="Archive" %>
