<%@ Application Inherits="HNConfiguration.Global" %>
