<%@ Application ClassName="HNConversionWebServicesApplication" Inherits="ASP.global_asax" %>
