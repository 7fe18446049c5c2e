<%@ Control Language="C#" AutoEventWireup="true" Inherits="HNFieldMappingAdmin.Controls.SmartNavControl" %>
<input type="hidden" id="snFocus" runat="server" />
<input type="hidden" id="snExpand" runat="server" />
<input type="hidden" id="snScrollX" runat="server" />
<input type="hidden" id="snScrollY" runat="server" />
<input type="hidden" id="pbSource" runat="server" />
<input type="hidden" id="pbAction" runat="server" />
<input type="hidden" id="pbParam" runat="server" />
