/*
 * Shows a paged grid of inventory items for the signed-in user, filtered by owner scope and type
 * group and drawn in one of two column layouts. Page_Init fills and translates the three
 * dropdowns, restores their choices from a settings cookie on the first request and from the
 * session afterwards, and applies the layout. When the data source selects, sqlDevices_Selecting
 * turns the two filter choices into a filter expression, which GetDebitSum also appends to its SQL
 * to total active debits for the grid footer. Each dropdown change writes its value to both cookie
 * and session, so later requests see it.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

public partial class frmDevices : PageBase
{
    /// <summary>
    /// These three keys name each saved choice in both the settings cookie and the session, so a
    /// value read from either store is handled the same way.
    /// </summary>
    private const string KeyDevicesFilterDeviceOwners = "DevicesFilterDeviceOwners";
    private const string KeyDevicesFilterDeviceTypes = "DevicesFilterDeviceTypes";
    private const string KeyDevicesSelectLayout = "DevicesSelectLayout";
    /// <summary>
    /// Set from the session in Page_Init; the owner list and owner filter read its role flags,
    /// login name and customer ID, so the session must hold a dsUser under "UserInfo".
    /// </summary>
    private dsUser CurrentUser;

    /// <summary>
    /// Runs before posted form values are loaded, so the stored choices applied here are overridden
    /// by whatever the user just picked, and the change handlers then receive that new value.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        CurrentUser = Session["UserInfo"] as dsUser;

        //Put texts and descriptions in dropdown lists
        LoadFilterOwners();
        LoadFilterTypes();
        LoadLayouts();

        // Only on the first request does the cookie seed the session; later postbacks rely on the
        // session alone, which the change handlers keep current.
        if (!this.Page.IsPostBack == true)
        {
            NameValueCollection Settings = Util.LoadSettingsFromCookie(this.Page);
            if (Settings != null && Settings[KeyDevicesFilterDeviceOwners] != null)
            {
                Session[KeyDevicesFilterDeviceOwners] = Settings[KeyDevicesFilterDeviceOwners];
            }
            if (Settings != null && Settings[KeyDevicesFilterDeviceTypes] != null)
            {
                Session[KeyDevicesFilterDeviceTypes] = Settings[KeyDevicesFilterDeviceTypes];
            }
            if (Settings != null && Settings[KeyDevicesSelectLayout] != null)
            {
                Session[KeyDevicesSelectLayout] = Settings[KeyDevicesSelectLayout];
            }
        }

        // The lists are already filled above, so the stored value can match one of their items;
        // without a stored value the first item is chosen, which for owners is always "0".
        if (Session[KeyDevicesFilterDeviceOwners] != null)
        {
            cmbFilterDeviceOwners.SelectedValue = Session[KeyDevicesFilterDeviceOwners].ToString();
        }
        else
        {
            cmbFilterDeviceOwners.SelectedIndex = 0;
        }

        if (Session[KeyDevicesFilterDeviceTypes]  != null)
        {
            cmbFilterDeviceTypes.SelectedValue = Session[KeyDevicesFilterDeviceTypes].ToString();
        }
        else
        {
            cmbFilterDeviceTypes.SelectedIndex = 0;
        }
        
        if (Session[KeyDevicesSelectLayout] != null)
        {
            cmbSelectLayout.SelectedValue = Session[KeyDevicesSelectLayout].ToString();
        }
        else
        {
            cmbSelectLayout.SelectedIndex = 0;
        }

        //Set presentation layout, depending on the users current selection
        SelectLayout(cmbSelectLayout.SelectedValue);
    }

    /// <summary>
    /// Totals DebitAmount over inventory rows whose debit exists and is active, narrowed by the
    /// same filter expression the grid uses, and returns it as text. With no matching rows SUM
    /// yields NULL, which comes back as DBNull and turns into an empty string.
    /// </summary>
    protected string GetDebitSum()
    {
        using (System.Data.SqlClient.SqlConnection Connection = new System.Data.SqlClient.SqlConnection())
        {
            Connection.ConnectionString = ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString;
            string FilterExpression = sqlDevices.FilterExpression;
            string Statement = "SELECT SUM(Debits.DebitAmount) AS SUM_DEBIT" + "\n" +
                "FROM Inventory INNER JOIN Debits ON Inventory.InventoryDebitID = Debits.DebitID" + "\n" +
                    "WHERE (Inventory.InventoryDebitExist = 1) AND (Inventory.InventoryDebitActive = 1)";
            // The filter is appended with AND, so each of its conditions must also be valid SQL
            // over the joined Inventory and Debits columns; an empty filter leaves only the debit
            // conditions.
            if (FilterExpression != null && FilterExpression != "")
            {
                Statement += " AND " + FilterExpression;
            }
            
            Connection.Open();
            System.Data.SqlClient.SqlCommand Command = new System.Data.SqlClient.SqlCommand(Statement, Connection);
            return Command.ExecuteScalar().ToString();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Needs the language ID in the session; calling ToString on a missing entry throws.
        dsLanguage.Translate(this, Session["DuoSTATIONLangID"].ToString());
    }

    /// <summary>
    /// Builds the owner choices from the user's roles: "0" for everyone, "1" for administrators and
    /// decision makers, "9" for handlers and administrators. An administrator gets all three; a
    /// user with none of these roles gets only "0". Each text is looked up under the control ID
    /// plus the item value, for example cmbFilterDeviceOwners1.
    /// </summary>
    protected void LoadFilterOwners()
    {
        ListItem Item;
        string sText, Key;
        string LanguageID = Session["DuoSTATIONLangID"].ToString();

        // Cleared so the list holds only the role-based items built below.
        cmbFilterDeviceOwners.Items.Clear();

        //--all own devices
        Key = cmbFilterDeviceOwners.ID; sText = dsLanguage.GetText(this, Key + "0", LanguageID, "mina utrustningar");
        Item = new ListItem(sText, "0");
        cmbFilterDeviceOwners.Items.Add(Item);

        //--devices of organization
        if (CurrentUser.UserAdministrator || CurrentUser.UserDecisionMaker)
        {
            Key = cmbFilterDeviceOwners.ID; sText = dsLanguage.GetText(this, Key + "1", LanguageID, "utrustningar i min organisation");
            Item = new ListItem(sText, "1");
            cmbFilterDeviceOwners.Items.Add(Item);
        }

        //--all devices
        if (CurrentUser.UserHandler || CurrentUser.UserAdministrator)
        {
            Key = cmbFilterDeviceOwners.ID; sText = dsLanguage.GetText(this, Key + "9", LanguageID, "alla utrustningar");
            Item = new ListItem(sText, "9");
            cmbFilterDeviceOwners.Items.Add(Item);
        }
    }

    /// <summary>
    /// Keeps the type items declared for the control and only replaces each text, looked up under
    /// the control ID plus the item value with the current text passed along; values stay
    /// unchanged, so the codes tested in sqlDevices_Selecting still match.
    /// </summary>
    protected void LoadFilterTypes()
    {
        ListItem Item;
        DropDownList cmbFilter = cmbFilterDeviceTypes;
        string sText, Key;
        string LanguageID = Session["DuoSTATIONLangID"].ToString();
        Key = cmbFilter.ID;
        for (int i = 0; i < cmbFilter.Items.Count; i++)
        {
            Item = cmbFilter.Items[i];
            sText = dsLanguage.GetText(this, Key + Item.Value, LanguageID, Item.Text);
            Item.Text = sText;
        }
    }
    
    /// <summary>
    /// Translates the layout items the same way, leaving their values untouched for SelectLayout.
    /// </summary>
    protected void LoadLayouts()
    {
        ListItem Item;
        DropDownList cmbData = cmbSelectLayout;
        string sText, Key;
        string LanguageID = Session["DuoSTATIONLangID"].ToString();
        Key = cmbData.ID;
        for (int i = 0; i < cmbData.Items.Count; i++)
        {
            Item = cmbData.Items[i];
            sText = dsLanguage.GetText(this, Key + Item.Value, LanguageID, Item.Text);
            Item.Text = sText;
        }
    }

    /// <summary>
    /// Gives plain and alternating data rows their CSS classes; RowState is a set of flags, so a
    /// row that is also in edit or selected state matches neither test and gets no class here.
    /// </summary>
    protected void gridDevices_RowCreated(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow && e.Row.RowState == DataControlRowState.Normal)
        {
            e.Row.CssClass = "normal";
        }

        if (e.Row.RowType == DataControlRowType.DataRow && e.Row.RowState == DataControlRowState.Alternate)
        {
            e.Row.CssClass = "alternate";
        }
    }

    protected void gridDevices_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Makes the whole row a link to Device.aspx for its InventoryID, with ref pointing
            // back to this page.
            e.Row.Attributes.Add("onClick", "javascript:window.location='Device.aspx?ID=" + (e.Row.DataItem as DataRowView)["InventoryID"] + "&ref=Devices.aspx';");
            // Overwritten for each bound row, so after binding the session holds the ID of the
            // last row on the current page.
            Session["DeviceRowId"] = (e.Row.DataItem as DataRowView)["InventoryID"];

        }
    }

    /// <summary>
    /// The data source raises this before each select, and the expression built here filters the
    /// rows it returns. For example, owners "1" and types "4" for customer ID 17 give
    /// (InventoryCustomerID='17') AND ((InventoryType &gt;= 6001) AND (InventoryType &lt;= 6301)).
    /// </summary>
    protected void sqlDevices_Selecting(object sender, SqlDataSourceSelectingEventArgs e)
    {
        //  InventoryType                               > FilterDeviceTypes
        //--------------------------------------------------------------------------
        //  Device         - 1-1302                     > "1"  - Device, all
        //  Environment    - 2001                       > "2"  - Environment
        //  Debit          - 3001                       > "3"  - Credit Cards
        //  Access device  - 6001-6301                  > "4"  - Access
        //  Phone account  - 7101-7131                  > "5"  - Phone
        //                 - 2101, 3101, 4001, 4101     > "9"  - All
        //                 - 4201, 5001, 5101, 7001, 7201

        string sFilterOwners = "", sFilterTypes = "", Exp = "";

        if (cmbFilterDeviceOwners.SelectedValue == "0")
        {
            // Prefixing "" turns a null login into an empty string, and doubling single quotes
            // keeps the value inside its literal, so a login a'b becomes 'a''b'.
            sFilterOwners = "(InventoryUserName='" + ("" + CurrentUser.UserLoginName).Replace("'", "''") + "')";
        }
        else if (cmbFilterDeviceOwners.SelectedValue == "1")
        {
            sFilterOwners = "(InventoryCustomerID='" + ("" + CurrentUser.UserCustomerID).Replace("'", "''") + "')";
        }
        else if (cmbFilterDeviceOwners.SelectedValue == "9")
        {
            // (1=1) gives a non-empty owner clause that matches every row; any value other than
            // "0", "1" or "9" leaves the owner clause empty.
            sFilterOwners = "(1=1)";
        }

        // Type "0" adds no condition, and a value not listed below does the same.
        if (cmbFilterDeviceTypes.SelectedValue == "0")
        {
            sFilterTypes = "";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "1")
        {
            sFilterTypes = "((InventoryType > 0) AND (InventoryType <= 1302))";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "2")
        {
            sFilterTypes = "(InventoryType = 2001)";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "3")
        {
            sFilterTypes = "(InventoryType IN (3001))";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "4")
        {
            sFilterTypes = "((InventoryType >= 6001) AND (InventoryType <= 6301))";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "5")
        {
            sFilterTypes = "((InventoryType >= 7101) AND (InventoryType <= 7131))";
        }
        else if (cmbFilterDeviceTypes.SelectedValue == "9")
        {
            sFilterTypes = "(InventoryType IN (2101, 3101, 4001, 4101, 4201, 5001, 5101, 7001, 7201))";
        }
        
        // Joins the parts with AND only when both exist; owners "9" with types "0" gives just
        // (1=1), and an empty result applies no filter.
        if (sFilterOwners != "")
        {
            Exp = sFilterOwners;
        }
        if (sFilterTypes != "")
        {
            if (Exp != "") Exp += " AND ";
            Exp += sFilterTypes;
        }

        sqlDevices.FilterExpression = Exp;

        // Set after FilterExpression is assigned, because GetDebitSum reads it. A new footer text
        // makes the grid bind again, so the text is set only when it changes.
        string DebitSum = GetDebitSum();
        if (gridDevices.Columns[9].FooterText != DebitSum)
        {
            gridDevices.Columns[9].FooterText = DebitSum;
        }
    }
    
    /// <summary>
    /// Switches the grid between two column sets: "0" shows the user name and modification columns
    /// with no footer, "1" hides those and shows columns 9 and 10 plus the footer carrying the
    /// debit sum. Any other value leaves column visibility and the footer as they were.
    /// </summary>
    protected void SelectLayout(string Layout)
    {
        //--Layout
        // 0 "rubrik"
        // 1 "aktivering"

        if (Layout == "0")
        {
            //Show visible colunms
            gridDevices.Columns[0].Visible = true;  //InventoryImage
            gridDevices.Columns[1].Visible = true;  //InventorySerialNumber
            gridDevices.Columns[2].Visible = true;  //InventoryExternNo
            gridDevices.Columns[3].Visible = false; //InventoryIDlink
            gridDevices.Columns[4].Visible = true;  //InventoryActive
            gridDevices.Columns[5].Visible = true;  //InventoryBlocked
            gridDevices.Columns[6].Visible = true;  //InventoryType
            gridDevices.Columns[7].Visible = true;  //InventoryUserName  
            gridDevices.Columns[8].Visible = true;  //InventoryModification
            gridDevices.Columns[9].Visible = false; //InventoryDebitExist
            gridDevices.Columns[10].Visible = false; //InventoryDebitActive

            gridDevices.ShowFooter = false;
        }
        else if (Layout == "1")
        {
            //Show visible colunms
            gridDevices.Columns[0].Visible = true;  //InventoryImage
            gridDevices.Columns[1].Visible = true;  //InventorySerialNumber
            gridDevices.Columns[2].Visible = true;  //InventoryExternNo
            gridDevices.Columns[3].Visible = false; //InventoryIDlink
            gridDevices.Columns[4].Visible = true;  //InventoryActive
            gridDevices.Columns[5].Visible = true;  //InventoryBlocked
            gridDevices.Columns[6].Visible = true;  //InventoryType
            gridDevices.Columns[7].Visible = false;  //InventoryUserName  
            gridDevices.Columns[8].Visible = false;//InventoryModification
            gridDevices.Columns[9].Visible = true;  //InventoryDebitExist
            gridDevices.Columns[10].Visible = true; //InventoryDebitActive

            gridDevices.ShowFooter = true;
        }

        // A page holds one data row fewer when the footer shows: 19 rather than 20.
        if (gridDevices.ShowFooter == true)
        {
            gridDevices.PageSize = 19;
        }
        else
        {
            gridDevices.PageSize = 20;
        }
    }

    /// <summary>
    /// Persists the new layout to cookie and session so Page_Init restores it on later requests,
    /// then applies it to the grid at once.
    /// </summary>
    protected void cmbSelectLayout_SelectedIndexChanged(object sender, EventArgs e)
    {
        string sLayout = cmbSelectLayout.SelectedValue;
        Util.SaveSettingToCookie(this.Page, KeyDevicesSelectLayout, sLayout);
        Session[KeyDevicesSelectLayout] = sLayout;
        SelectLayout(sLayout);
    }

    /// <summary>
    /// Persists the owner choice the same way, then selects again so the grid rows and the debit
    /// footer follow the new filter.
    /// </summary>
    protected void cmbFilterDeviceOwners_SelectedIndexChanged(object sender, EventArgs e)
    {
        Util.SaveSettingToCookie(this.Page, KeyDevicesFilterDeviceOwners, cmbFilterDeviceOwners.SelectedValue);
        Session[KeyDevicesFilterDeviceOwners] = cmbFilterDeviceOwners.SelectedValue;
        sqlDevices.Select(DataSourceSelectArguments.Empty);
    }

    /// <summary>
    /// Works like the owner handler, for the type filter.
    /// </summary>
    protected void cmbFilterDeviceTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        Util.SaveSettingToCookie(this.Page, KeyDevicesFilterDeviceTypes, cmbFilterDeviceTypes.SelectedValue);
        Session[KeyDevicesFilterDeviceTypes] = cmbFilterDeviceTypes.SelectedValue;
        sqlDevices.Select(DataSourceSelectArguments.Empty);
    }

    protected void btnBack_Click(object sender, EventArgs e)
    {
        BackToRefferer();
    }
}
