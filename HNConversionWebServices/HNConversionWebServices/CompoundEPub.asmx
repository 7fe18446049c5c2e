<%@ WebService Language="C#" Class="CompoundEPub" %>
