<%@ Application Inherits="WebApplication3.MvcApplication" Language="C#" %>
