<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.TopicContent, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
