using System;
using System.Web.UI;

public class PageBase : Page
{
    // Links to a page carry the page to return to as "ref"; without it the way back is the start page.
    protected void BackToRefferer()
    {
        string Refferer = Request.QueryString["ref"];
        Response.Redirect(String.IsNullOrEmpty(Refferer) ? "Start.aspx" : Refferer);
    }
}
