<%@ WebService Language="C#" Class="CompoundPdf" %>
