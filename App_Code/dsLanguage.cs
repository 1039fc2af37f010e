/*
 * Looks up translated texts in the Texts table and applies them to a page's controls. Translate
 * walks the control tree depth-first and calls GetText for each labelled control with an ID; each
 * call opens its own connection.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

// Translated texts of the Texts table, by language, page (file name) and key.
public class dsLanguage
{
    public static string GetText(Page Page, string Key, string LanguageID, string DefaultText)
    {
        using (SqlConnection Connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DuoSTATIONConnectionString"].ConnectionString))
        {
            SqlCommand Command = new SqlCommand("SELECT TextValue FROM Texts WHERE (TextLanguageID = @LanguageID) AND (TextPage = @Page) AND (TextKey = @Key)", Connection);
            Command.Parameters.AddWithValue("@LanguageID", LanguageID);
            // Only the file name is matched, so same-named pages in different folders share texts;
            // for example, ~/Admin/Start.aspx gives Start.aspx.
            Command.Parameters.AddWithValue("@Page", Path.GetFileName(Page.AppRelativeVirtualPath));
            Command.Parameters.AddWithValue("@Key", Key);
            Connection.Open();
            object Text = Command.ExecuteScalar();
            // When there is no row or the value is NULL, DefaultText is returned, so an
            // untranslated control keeps the text from its markup.
            return Text == null || Text == DBNull.Value ? DefaultText : Text.ToString();
        }
    }

    // Labels, links and buttons get the text keyed by their control ID; other controls keep theirs.
    public static void Translate(Control Parent, string LanguageID)
    {
        foreach (Control Item in Parent.Controls)
        {
            if (Item.ID != null && Item is Label)
            {
                ((Label)Item).Text = GetText(Item.Page, Item.ID, LanguageID, ((Label)Item).Text);
            }
            else if (Item.ID != null && Item is HyperLink)
            {
                ((HyperLink)Item).Text = GetText(Item.Page, Item.ID, LanguageID, ((HyperLink)Item).Text);
            }
            else if (Item.ID != null && Item is IButtonControl)
            {
                ((IButtonControl)Item).Text = GetText(Item.Page, Item.ID, LanguageID, ((IButtonControl)Item).Text);
            }
            // Every child is visited, translated or not, so controls nested inside containers are
            // reached too.
            Translate(Item, LanguageID);
        }
    }
}
