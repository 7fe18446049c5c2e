<%@ Application Language="C#" %>
<%@ Import Namespace="System.Security.Principal" %>
<script runat="server">
	// Where the host authenticated nobody (Mono's host has no Windows authentication), the request runs as a
	// WindowsPrincipal of the account the site runs under, since the master index managers cast the thread
	// principal to one.
	void Application_AuthenticateRequest(object sender, EventArgs e)
	{
		if (Context.User == null || !Context.User.Identity.IsAuthenticated)
			Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
	}
</script>
