<%@ Page Language="C#" EnableSessionState="false" %>
<%-- Stand-in for the sign-in service: signs in any login name ("name" or "GROUP\name") with the
     roles given (comma-separated) in the ticket's UserData. It checks no password. --%>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        FormsAuthenticationTicket Ticket = new FormsAuthenticationTicket(1, txtName.Text, DateTime.Now, DateTime.Now.AddHours(8), false, txtRoles.Text);
        Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(Ticket)));
        Response.Redirect(FormsAuthentication.GetRedirectUrl(txtName.Text, false));
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
<form id="form1" runat="server">
    Name <asp:TextBox ID="txtName" runat="server" />
    Roles <asp:TextBox ID="txtRoles" runat="server" />
    <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
</form>
</body>
</html>
