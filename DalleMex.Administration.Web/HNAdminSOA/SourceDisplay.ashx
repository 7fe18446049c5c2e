<%@ WebHandler Language="C#" Class="DalleMex.Administration.Web.Controls.SourceDisplay" %>
