<%@ Application Inherits="HNFieldMappingAdmin.Global" %>
