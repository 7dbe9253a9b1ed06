<%@ Application Inherits="EasyLeave.MvcApplication" Language="C#" %>
