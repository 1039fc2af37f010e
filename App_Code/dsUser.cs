/*
 * Copies one Users row into a plain object whose fields hold the login name, customer ID and three
 * role flags.
 */
using System;
using System.Data;

// The signed-in user's row of the Users table.
public class dsUser
{
    public string UserLoginName;
    public string UserCustomerID;
    public bool UserAdministrator;
    public bool UserDecisionMaker;
    public bool UserHandler;

    public static dsUser Parse(DataRow Row)
    {
        dsUser User = new dsUser();
        User.UserLoginName = Convert.ToString(Row["UserLoginName"]);
        User.UserCustomerID = Convert.ToString(Row["UserCustomerID"]);
        // Role columns must hold values Convert.ToBoolean accepts, such as bit values; a DBNull in
        // them throws.
        User.UserAdministrator = Convert.ToBoolean(Row["UserAdministrator"]);
        User.UserDecisionMaker = Convert.ToBoolean(Row["UserDecisionMaker"]);
        User.UserHandler = Convert.ToBoolean(Row["UserHandler"]);
        return User;
    }
}
