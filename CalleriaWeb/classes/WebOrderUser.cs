using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;

namespace CalleriaWeb.classes
{
    /// <summary>
    /// Signs in to the web-order portal: a customer (active Customer_Master row, its web password)
    /// or a rep (rep_master web login, as portal A), and sets the session the order pages read:
    /// UserID (the customer's or the rep's code) and uType (C customer, R rep).
    /// </summary>
    public static class WebOrderUser
    {
        /// <summary>"" when signed in, else the message to show.</summary>
        public static string Login(string user, string password, bool isRep, HttpSessionState session)
        {
            string query = isRep
                ? "select rep_code as code, rep_password as password, rep_web_active as active from rep_master where rep_username=@user"
                : "select cus_code as code, cus_web_password as password, cus_activemode as active from Customer_Master where cast(cus_code as varchar(20))=@user";
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(QueryExecuteObject.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(query, con))
            {
                cmd.Parameters.AddWithValue("@user", user.Trim());
                new SqlDataAdapter(cmd).Fill(dt);
            }
            if (dt.Rows.Count.Equals(0))
            {
                return "Invalid User";
            }
            if (!Convert.ToBoolean(dt.Rows[0]["active"]))
            {
                return "Login deactivated.";
            }
            if (!dt.Rows[0]["password"].ToString().Equals(password))
            {
                return "Invalid password";
            }
            session["UserID"] = dt.Rows[0]["code"].ToString();
            session["uType"] = isRep ? "R" : "C";
            return "";
        }
    }
}
