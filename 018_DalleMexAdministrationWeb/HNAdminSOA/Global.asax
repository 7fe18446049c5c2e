<%@ Application Language="C#" %>
<%@ Import Namespace="System.Security.Principal" %>
<script runat="server">
	// Windows authentication, which Mono's host lacks: each request runs as a WindowsPrincipal of the account
	// the site runs under, as under IIS, since the master index managers cast the thread principal to one.
	void Application_AuthenticateRequest(object sender, EventArgs e)
	{
		Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
	}
</script>
