/*
 * Lists the sessions connected to two named databases on the configured SQL Server, showing each
 * session's ID, host, database and program in a read-only grid. The constructor builds the
 * controls, calls GlobalVariables.ReadINI and then loads the list. The Refresh button reloads it
 * and Close closes the form. Each load opens its own connection to master, runs sp_who2, filters
 * and sorts the result in memory, fills the grid, and shows any error in a message box.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using GarreDor.Common;
using System.Data;

namespace Calleria.Shortcut
{
    public class WhoAccessMe : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private SplitContainer sc_Main;
        private Button but_Close;
        private DataGridView dgv_WhoAccessMe;
        private Button but_Refresh;

        public WhoAccessMe()
        {
            InitializeComponent();
            GlobalVariables.ReadINI();
            loadWhoAccessMe();
        }

        private void loadWhoAccessMe() 
        {
            SqlConnectionStringBuilder sqlConnectionBuilder = null;
            SqlConnection sqlcon = null;
            SqlCommand sqlcmd = null;
            try
            {
                // Rows and columns are cleared and rebuilt on every load, so a refresh does not
                // duplicate columns; the column names given here are the keys used later when
                // filling cells.
                dgv_WhoAccessMe.Rows.Clear();
                dgv_WhoAccessMe.Columns.Clear();
                dgv_WhoAccessMe.Columns.Add("spid", "ID");
                dgv_WhoAccessMe.Columns.Add("hostname", "Host Name");
                dgv_WhoAccessMe.Columns.Add("dbname", "Database Name");
                dgv_WhoAccessMe.Columns.Add("programname", "Program Name");
                foreach (DataGridViewColumn dr in dgv_WhoAccessMe.Columns)
                {
                    dr.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    dr.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                
                sqlConnectionBuilder = new SqlConnectionStringBuilder();
                // The data source is the server name, followed by a backslash and the instance
                // name only when one is set: server SRV with instance SQLEXPRESS gives
                // SRV\SQLEXPRESS, while an empty instance gives just SRV.
                sqlConnectionBuilder.DataSource = GlobalVariables.ServerName + (GlobalVariables.SqlInstanceName.Equals("") ? "" : @"\" + GlobalVariables.SqlInstanceName);
                sqlConnectionBuilder.InitialCatalog = "master";
                sqlConnectionBuilder.UserID = GlobalVariables.SqlUserId;
                sqlConnectionBuilder.Password = GlobalVariables.SqlPassword;
                // WorkstationID is the host name the server records for this connection, so this
                // form's own session reports as ServerSortCut.
                sqlConnectionBuilder.WorkstationID = "ServerSortCut";
                sqlcon = new SqlConnection(sqlConnectionBuilder.ConnectionString);
                sqlcon.Open();
                sqlcmd = new SqlCommand();
                {
                    DataTable dt = new DataTable();
                    // A timeout of zero lets sp_who2 run without a time limit.
                    sqlcmd.CommandTimeout = 0;
                    sqlcmd.CommandType = CommandType.StoredProcedure;
                    sqlcmd.CommandText = "sp_who2";
                    sqlcmd.Connection = sqlcon;
                    dt.Load(sqlcmd.ExecuteReader());
                    sqlcmd.Dispose();
                    // Keeps sessions with an ID above 50 that are in either listed database, drops
                    // those whose host name is DBMaintainOpen (LIKE without a wildcard matches the
                    // whole name), and orders the rest by spid.
                    DataRow[] dr = dt.Select("spid>50 and dbname in('calleria','calleriawo') and hostname not like('DBMaintainOpen')", "spid");
                    if (dr.Length>0) 
                    {
                        foreach (DataRow dw in dr)
                        {
                            // Each matching session becomes one grid row; with no matches the grid
                            // keeps only its headers.
                            int Index = dgv_WhoAccessMe.Rows.Add();
                            dgv_WhoAccessMe.Rows[Index].Cells["spid"].Value = dw["spid"].ToString();
                            dgv_WhoAccessMe.Rows[Index].Cells["hostname"].Value = dw["hostname"].ToString();
                            dgv_WhoAccessMe.Rows[Index].Cells["dbname"].Value = dw["dbname"].ToString();
                            dgv_WhoAccessMe.Rows[Index].Cells["programname"].Value = dw["programname"].ToString();
                        }
                    }
                    dgv_WhoAccessMe.Columns["spid"].Width = 50;
                    dgv_WhoAccessMe.Columns["hostname"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dgv_WhoAccessMe.Columns["dbname"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    dgv_WhoAccessMe.Columns["programname"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }
            catch (Exception ex)
            {
                // After a failure the grid keeps whatever was built before the error, such as the
                // empty columns.
                MessageBox.Show(ex.Message, "Sollelia Soft", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The finally block releases the command and an open connection and clears the
                // builder, on success and on failure alike.
                if (sqlcmd != null)
                {
                    sqlcmd.Dispose();
                }
                if (sqlcon != null && sqlcon.State == ConnectionState.Open)
                {
                    sqlcon.Dispose();
                    sqlcon.Close();
                }
                if (sqlConnectionBuilder != null)
                {
                    sqlConnectionBuilder.Clear();
                }
            }
        }

        private void but_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void but_Refresh_Click(object sender, EventArgs e)
        {
            loadWhoAccessMe();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.sc_Main = new System.Windows.Forms.SplitContainer();
            this.dgv_WhoAccessMe = new System.Windows.Forms.DataGridView();
            this.but_Refresh = new System.Windows.Forms.Button();
            this.but_Close = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.sc_Main)).BeginInit();
            this.sc_Main.Panel1.SuspendLayout();
            this.sc_Main.Panel2.SuspendLayout();
            this.sc_Main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_WhoAccessMe)).BeginInit();
            this.SuspendLayout();
            // 
            // sc_Main
            // 
            this.sc_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_Main.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.sc_Main.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sc_Main.IsSplitterFixed = true;
            this.sc_Main.Location = new System.Drawing.Point(0, 0);
            this.sc_Main.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.sc_Main.Name = "sc_Main";
            this.sc_Main.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // sc_Main.Panel1
            // 
            this.sc_Main.Panel1.Controls.Add(this.dgv_WhoAccessMe);
            // 
            // sc_Main.Panel2
            // 
            this.sc_Main.Panel2.Controls.Add(this.but_Refresh);
            this.sc_Main.Panel2.Controls.Add(this.but_Close);
            this.sc_Main.Size = new System.Drawing.Size(852, 421);
            this.sc_Main.SplitterDistance = 389;
            this.sc_Main.SplitterWidth = 1;
            this.sc_Main.TabIndex = 0;
            // 
            // dgv_WhoAccessMe
            // 
            this.dgv_WhoAccessMe.AllowUserToAddRows = false;
            this.dgv_WhoAccessMe.AllowUserToDeleteRows = false;
            this.dgv_WhoAccessMe.AllowUserToResizeColumns = false;
            this.dgv_WhoAccessMe.AllowUserToResizeRows = false;
            this.dgv_WhoAccessMe.BackgroundColor = System.Drawing.Color.White;
            this.dgv_WhoAccessMe.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_WhoAccessMe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_WhoAccessMe.Location = new System.Drawing.Point(0, 0);
            this.dgv_WhoAccessMe.MultiSelect = false;
            this.dgv_WhoAccessMe.Name = "dgv_WhoAccessMe";
            this.dgv_WhoAccessMe.ReadOnly = true;
            this.dgv_WhoAccessMe.RowHeadersVisible = false;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.PeachPuff;
            this.dgv_WhoAccessMe.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgv_WhoAccessMe.ShowCellErrors = false;
            this.dgv_WhoAccessMe.ShowEditingIcon = false;
            this.dgv_WhoAccessMe.ShowRowErrors = false;
            this.dgv_WhoAccessMe.Size = new System.Drawing.Size(852, 389);
            this.dgv_WhoAccessMe.TabIndex = 0;
            // 
            // but_Refresh
            // 
            this.but_Refresh.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Refresh.Dock = System.Windows.Forms.DockStyle.Right;
            this.but_Refresh.Location = new System.Drawing.Point(662, 0);
            this.but_Refresh.Name = "but_Refresh";
            this.but_Refresh.Size = new System.Drawing.Size(95, 31);
            this.but_Refresh.TabIndex = 1;
            this.but_Refresh.Text = "Refresh";
            this.but_Refresh.UseVisualStyleBackColor = true;
            this.but_Refresh.Click += new System.EventHandler(this.but_Refresh_Click);
            // 
            // but_Close
            // 
            this.but_Close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Close.Dock = System.Windows.Forms.DockStyle.Right;
            this.but_Close.Location = new System.Drawing.Point(757, 0);
            this.but_Close.Name = "but_Close";
            this.but_Close.Size = new System.Drawing.Size(95, 31);
            this.but_Close.TabIndex = 0;
            this.but_Close.Text = "Close";
            this.but_Close.UseVisualStyleBackColor = true;
            this.but_Close.Click += new System.EventHandler(this.but_Close_Click);
            // 
            // WhoAccessMe
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(852, 421);
            this.ControlBox = false;
            this.Controls.Add(this.sc_Main);
            this.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WhoAccessMe";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Who Access Me";
            this.sc_Main.Panel1.ResumeLayout(false);
            this.sc_Main.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_Main)).EndInit();
            this.sc_Main.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_WhoAccessMe)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
