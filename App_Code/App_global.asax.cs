/*
 * Gives each new session a display language and, for a signed-in user, that user's record from the
 * Users table, and on each request it attaches roles from the forms ticket to the user.
 * Session_Start takes the language from a cookie, then the DefaultLanguageID setting, then "se",
 * and stores the parsed user row in session. Application_AuthenticateRequest swaps the request's
 * user for a GenericPrincipal built from the ticket's UserData.
 */
namespace ASP {
    public class global_asax : System.Web.HttpApplication {
        private void Application_Start(object sender, System.EventArgs e) {
        }
        private void Application_End(object sender, System.EventArgs e) {
        }
        private void Application_Error(object sender, System.EventArgs e) {
        }
        private void Session_Start(object sender, System.EventArgs e) {
            try {
                System.Web.UI.WebControls.SqlDataSource SqlDataSource1 = new System.Web.UI.WebControls.SqlDataSource();
                // Only a null result falls back to configuration; any other cookie value, empty
                // included, is stored as the session language.
                string lang = Util.LoadSettingFromCookie(Request, "DuoSTATIONLangID");
                if ((lang != null)) {
                    Session["DuoSTATIONLangID"] = lang;
                }
                else {
                    lang = System.Configuration.ConfigurationManager.AppSettings["DefaultLanguageID"];
                    // A missing or empty DefaultLanguageID setting gives "se".
                    if (((lang == null) 
                                || (lang == ""))) {
                        lang = "se";
                    }
                    Session["DuoSTATIONLangID"] = lang;
                }
                // Anonymous sessions get only the language and no UserInfo or UserLoginName.
                if ((System.Web.HttpContext.Current.User.Identity.IsAuthenticated == true)) {
                    SqlDataSource1.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString;
                    string loginName = System.Web.HttpContext.Current.User.Identity.Name;
                    string[] loginNameSplitted = loginName.Split(new char[] {
                                '\\'});
                    // An upper bound of 0 means the name had no backslash, so the lookup uses the
                    // login name alone; "GROUP\name" splits into "GROUP" and "name", matched as
                    // group and login, and parts after a second backslash are ignored.
                    if ((loginNameSplitted.GetUpperBound(0) == 0)) {
                        SqlDataSource1.SelectCommand = "SELECT * FROM Users WHERE (UserLoginName = @UserLoginName)";
                        SqlDataSource1.SelectParameters.Add("UserLoginName", System.Web.HttpContext.Current.User.Identity.Name);
                    }
                    else {
                        SqlDataSource1.SelectCommand = "SELECT * FROM Users WHERE (UserLoginName = @UserLoginName) AND (UserGroupName = @UserGroupName)";
                        SqlDataSource1.SelectParameters.Add("UserLoginName", loginNameSplitted[1]);
                        SqlDataSource1.SelectParameters.Add("UserGroupName", loginNameSplitted[0]);
                    }
                    // Rows[0] throws when no user matches; the catch below then abandons the session
                    // and rethrows, so no session goes on without UserInfo and UserLoginName.
                    dsUser dsUser = dsUser.Parse(((System.Data.DataView)(SqlDataSource1.Select(System.Web.UI.DataSourceSelectArguments.Empty))).Table.Rows[0]);
                    Session["UserInfo"] = dsUser;
                    Session["UserLoginName"] = dsUser.UserLoginName;
                }
            }
            catch {
                Session.Abandon();
                throw;
            }
        }
        private void Session_End(object sender, System.EventArgs e) {
        }
        protected void Application_AuthenticateRequest(object sender, System.EventArgs e) {
            if (((System.Web.HttpContext.Current.User != null) 
                        && (System.Web.HttpContext.Current.User.Identity.IsAuthenticated == true))) {
                // Only forms identities carry a ticket; any other identity keeps its original
                // principal and roles.
                if ((System.Web.HttpContext.Current.User.Identity is System.Web.Security.FormsIdentity)) {
                    System.Web.Security.FormsIdentity id = ((System.Web.Security.FormsIdentity)(System.Web.HttpContext.Current.User.Identity));
                    System.Web.Security.FormsAuthenticationTicket ticket = id.Ticket;
                    string userData = ticket.UserData;
                    // UserData "Admin,Editor" yields roles Admin and Editor; an empty UserData
                    // yields a single empty role.
                    string[] roles = userData.Split(new char[] {
                                ','});
                    // Role checks later in this request see these roles.
                    System.Web.HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(id, roles);
                }
            }
        }
	}
}
