<%@ Application Inherits="TalvavanPortal.MvcApplication" Language="C#" %>
