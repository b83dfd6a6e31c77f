<%@ Application Inherits="HRSoftware.MvcApplication" Language="C#" %>
