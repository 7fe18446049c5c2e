<%@ WebService Language="C#" Class="DocumentTypeProfileService" %>
