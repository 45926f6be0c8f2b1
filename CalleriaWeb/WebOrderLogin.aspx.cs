/*
 * Passes the typed user and password to WebOrderUser.Login, with the rep flag set when the radio
 * list's value is R. An empty message means signed in, so only then does the page redirect to
 * Homepage.
 */
using System;
using System.Web.UI.WebControls;
using CalleriaWeb.classes;

/// <summary>The web-order portal's sign-in (customer or rep); opens Homepage.</summary>
public partial class WebOrderLogin : System.Web.UI.Page
{
    protected RadioButtonList rblUserType;
    protected TextBox txtUser;
    protected TextBox txtPassword;
    protected Label lblError;

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        lblError.Text = WebOrderUser.Login(txtUser.Text, txtPassword.Text, rblUserType.SelectedValue.Equals("R"), Session);
        if (lblError.Text.Length.Equals(0))
        {
            Response.Redirect("Homepage.aspx");
        }
    }
}
