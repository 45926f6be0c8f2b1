/*
 * Changes database user access in three steps: stop the Windows service named MSSQL$ plus the
 * instance name, start it again, then call SYSBatFileExecute.SQLUserAccess with an upper-cased
 * database name and a flag. The flag is true for single-user and false for multi-user. The
 * setMultiUser overload without a database name first asks SQLDatabaseStatus.checkSingleUser which
 * of its two fixed databases are online but not multi-user, and restarts only if there is at least
 * one. Each method returns true on success and rethrows any exception.
 */
using System;

using System.Data.SqlClient;
using System.Data;

using System.Windows.Forms;



namespace Calleria.Tools.Common
{
    /*! @class SQLUserAccess
     *  @brief Class for SQLUserAccess.
     * 
     *  This class is used to SQLUserAccess to database server.
     */
    public static class SQLUserAccess
    {

        public static bool setSingleUser(
            String sqlServerName
            , String sqlInstance
            , String sqlUser
            , String sqlPassword
            , String SetSingleUserDatabaseName)
        {
            try
            {
                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.stop);
                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.start);
                // The database name is upper-cased before it is passed. The final true is the
                // single-user flag, matched by false in both setMultiUser overloads.
                SYSBatFileExecute.SQLUserAccess(sqlInstance, sqlUser, sqlPassword, SetSingleUserDatabaseName.ToUpper(), true);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
        public static bool setMultiUser(
            String sqlServerName
            , String sqlInstance
            , String sqlUser
            , String sqlPassword
            , String SetMultiUserUserDatabaseName)
        {
            try
            {
                String sqlServer = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                    sqlServer += @"\" + sqlInstance;

                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.stop);
                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.start);
                SYSBatFileExecute.SQLUserAccess(sqlInstance, sqlUser, sqlPassword, SetMultiUserUserDatabaseName.ToUpper(), false);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
        /// <summary>
        /// Acts only on the rows from checkSingleUser, so nothing restarts when neither fixed
        /// database needs a change. Otherwise one restart is followed by a multi-user call for each
        /// returned database.
        /// </summary>
        public static bool setMultiUser(
            String sqlServerName
            , String sqlInstance
            , String sqlUser
            , String sqlPassword)
        {
            try
            {
                DataTable dtSINGLEUser = SQLDatabaseStatus.checkSingleUser(sqlServerName, sqlInstance,
                    sqlUser,
                    sqlPassword);
                String sqlServer = sqlServerName;
                if(sqlInstance.Trim().Length>0)
                    sqlServer += @"\"+sqlInstance;
                
                if (dtSINGLEUser.Rows.Count > 0)
                {
                    SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.stop);
                    SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.start);
                    foreach (DataRow drSINGLEUser in dtSINGLEUser.Rows)
                    {
                        SYSBatFileExecute.SQLUserAccess(sqlInstance, sqlUser, sqlPassword, drSINGLEUser["Database Name"].ToString().ToUpper(), false);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
    }
}
