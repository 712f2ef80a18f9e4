<%@ Application Language="C#" Inherits="Sitecore.Web.Application" %>
