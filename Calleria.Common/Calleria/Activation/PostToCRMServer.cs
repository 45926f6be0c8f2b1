/*
 * Loads every post_to_crm_server row whose status is 'P', then sends each row's ptcs_data to the
 * CRM server in turn and marks it 'C' once the server accepts it. A refusal or any failure ends
 * the run and is only logged. Rows already marked stay 'C', and the rest stay 'P' for the next
 * call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.Activation
{
    /// <summary>
    /// Sends the posts still pending in post_to_crm_server (status "P", e.g. service pack results
    /// recorded while the CRM server was out of reach) and marks each one the server accepts "C".
    /// </summary>
    public static class PostToCRMServer
    {
        public static void Post()
        {
            try
            {
                GlobalVariables.ReadINI();
                DataTable dt = new DataTable();
                using (SqlConnection con = new SqlConnection(GlobalVariables.SqlConnectionString))
                using (SqlCommand cmd = new SqlCommand("select ptcs_id, ptcs_data from post_to_crm_server where ptcs_satus='P'", con))
                {
                    con.Open();
                    // All pending rows are read into memory and the reading connection is closed
                    // before any request goes out, so no connection stays open while waiting on
                    // the server.
                    dt.Load(cmd.ExecuteReader());
                }
                foreach (DataRow dr in dt.Rows)
                {
                    objCRM_RFCRData responce = CRMDataContract.json_To_objCRM_RFCRData(CRMServerRequest.crmRFCRData(dr["ptcs_data"].ToString(), true));
                    if (responce.Error)
                    {
                        throw new Exception("CRM server refused the post :: " + responce.Message);
                    }
                    using (SqlConnection con = new SqlConnection(GlobalVariables.SqlConnectionString))
                    using (SqlCommand cmd = new SqlCommand("update post_to_crm_server set ptcs_satus='C' where ptcs_id=@id", con))
                    {
                        // The id is taken from the loaded row, so only the post just accepted
                        // changes status.
                        cmd.Parameters.AddWithValue("@id", dr["ptcs_id"]);
                        con.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing is rethrown, so callers see no exception even when no post was sent.
                new Log().WriteErrorLog(ex);
            }
        }
    }
}
