/*
 * Runs the login page. On first load it clears the session when asked to log out, and it shows a
 * designation drop-down, filled from designation_master, unless company 1 has type "HO". On submit
 * it looks up the entered user name among the rows returned by usp_web_report_user, optionally
 * narrowed by the chosen designation. It then checks the active flag and the password, stores the
 * user's code, company access and designation in the session, and redirects to the dashboard.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
public partial class Login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // The Logout link of the dashboard's menu ends the session.
            if (Request.QueryString["logout"] != null)
            {
                // Removing userid here makes the dashboard master page send the visitor back to
                // this page.
                Session.Clear();
            }

            loginby.Visible = false;
            ddlloginby.Visible = false;

            
            // A missing row gives null, which becomes "" so the check below shows the designation
            // drop-down.
            Object company = QueryExecuteObject.ExecuteScalar("select cmp_type from company_master where cmp_id=1");
            if (company == null)
            { company = ""; }

            if (!company.Equals("HO"))
            {
                loginby.Visible = true;
                ddlloginby.Visible = true;
                // Only designations with id below 51 are offered.
                ddlloginby.DataSource = QueryExecuteObject.dataTable("select dsm_id, dsm_name from designation_master where dsm_id <51");
                ddlloginby.DataTextField = "dsm_name";
                ddlloginby.DataValueField = "dsm_id";
                ddlloginby.DataBind();

            }
        }
    }
    protected string getCatpion(int captionId)
    {
        return webcommon.getScreenCaption(captionId);
    }
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        try
        {



            int accdesignationid = 0;

            // When the drop-down is hidden, accdesignationid stays 0 and only the user name is
            // filtered on.
            if (ddlloginby.Visible)
            { accdesignationid = Convert.ToInt32(ddlloginby.SelectedItem.Value.ToString()); }

            DataTable dt = QueryExecuteObject.dataTable("execute usp_web_report_user");
            // Quotes are doubled so the name stays one literal in the DataTable filter: O'Neil
            // becomes username='O''Neil', and designation 5 appends " and designationid=5".
            DataRow[] dr = dt.Select("username='" + txtUserID.Text.Replace("'", "''") + "'" + (accdesignationid > 0 ? " and designationid=" + accdesignationid  : ""));
            
            {
                // When several rows match, only the first is used below.
                if (dr.Length.Equals(0))
                {
                    lblError.Text = "Invalid User";
                    return;

                }

               bool valid = Convert.ToBoolean(dr[0]["active"].ToString());
               String _strpassword = dr[0]["password"].ToString();
               string usrcode = dr[0]["code"].ToString();
               string _accessCompany = dr[0]["companys"].ToString();
               string designationid = dr[0]["designationid"].ToString();

               // The checks run in order, inactive then wrong password, so each failure shows its
               // own message.
               if (!valid) 
               {
                   lblError.Text = "Login portal deactivated.";
                   return; 
               }

               if (!_strpassword.Equals(txtPwd.Text))
               {
                   lblError.Text = "Invalid password";
                   return; 
               }

                
               
                    Session["userid"] = usrcode;
                    Session["accesscompany"] = _accessCompany;
                    Session["designationid"] = designationid;
                        Response.Redirect("dashboard.aspx");
            }
        }
        catch(Exception ex)
        {
            // Failures such as an active value that is not a boolean are only logged, and lblError
            // keeps its previous text.
            Log.writeLog(ex);
        }
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Session.Clear();
        Response.Redirect("http://www.company.example/");
    }
    protected void chkLogin_CheckedChanged(object sender, EventArgs e)
    {
        // The checkbox only changes the user label's caption and style; the login lookup does not
        // read it.
        if (chkLogin.Checked)
        {
            lblUser.Text = "Calleria CRM ID";
            lblUser.CssClass = "lblUserCss";
        }
        else
        {
           lblUser.Text = "User";
           lblUser.CssClass = "lblUserCss1";
        }
    }
}
