<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.TopicStructured, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
