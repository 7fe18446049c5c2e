<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.view, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
