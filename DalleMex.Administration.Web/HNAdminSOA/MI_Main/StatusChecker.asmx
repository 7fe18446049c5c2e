<%@ WebService Language="C#" Class="MI_Main.StatusChecker" %>
