/*
 * Takes a manual backup either into a saved default folder or into a folder picked for one run,
 * and lets the user change that default. The default folder is read from, and written back to, the
 * backup_setting row with bs_isserver=1 and the current NewVersionSystemID, and it is shown in the
 * label. When Calleria.BackupNotify.exe exists in the install's Bin folder, a backup runs it as
 * administrator; otherwise a manualBackup is constructed for the folder. Either way, the form then
 * closes.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using GarreDor.Common;
using ObsaRen;
using System.Data.SqlClient;
using System.IO;
using System.Drawing;
using Calleria.Tools.Common;
using Calleria.Activation;

namespace Calleria.Shortcut
{
    public class TakeManualBackup : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Button but_SetDefaultLocation;
        private Label lbl_DefaultLocation;
        private Button but_SaveToCustomLocation;
        private Button but_BackupSaveToDefaultLocation;
        private Button but_Close;
        public TakeManualBackup()
        {
            InitializeComponent();
            // Width and height are set after InitializeComponent, so they override the designer's
            // size for the outer window.
            this.Width = 505;
            this.Height = 142;
            GlobalVariables.ReadINI();
            // The label's text also serves as the current default path, which the backup and
            // double-click handlers check with Directory.Exists.
            lbl_DefaultLocation.Text = SQLCMD.getFieldValue("select bs_manual_backup_default_location from backup_setting where bs_isserver=1" +
                " and bs_system_id='"+ NewVersionSystemID.get() + "'", GlobalVariables.SqlConnectionString, 500);
        }

        private void but_SaveToCustomLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.ShowNewFolderButton = true;
            DialogResult result = folderBrowserDialog1.ShowDialog();
            
            if (result == DialogResult.OK)
            {
                // The title changes to a wait message before the backup starts; a cancelled dialog
                // leaves the form open and unchanged.
                this.Text = "Manual Backup Taken Please Wait.......";
                GlobalVariables.ReadINI();
                String strPath = GlobalVariables.installpath + "\\Bin\\Calleria.BackupNotify.exe";
                if (System.IO.File.Exists(strPath))
                {
                    // The argument is one quoted string that joins the two server keys and the
                    // folder with '~', the same layout Main splits: keys K1 and K2 with folder
                    // D:\My Backups give "K1~K2~D:\My Backups", and the quotes keep the space from
                    // splitting it.
                    systemAPI.excuteRunProcessAsAdministrator(Path.Combine(GlobalVariables.installpath,
                        "Bin", "Calleria.BackupNotify.exe"),
                        "\"" + ServerURLKeys.Keys.Item1 + "~" + ServerURLKeys.Keys.Item2 + "~" + folderBrowserDialog1.SelectedPath + "\"",
                        false);
                }
                else
                {
                    /* use below logic if backup notify is not there, because script is created inside the coding */
                    manualBackup mb = new manualBackup(folderBrowserDialog1.SelectedPath, true, "");
                }
                // Calling the Close handler directly closes the form once the backup has been
                // started.
                but_Close_Click(but_Close,new EventArgs());
            }
        }

        private void but_SetDefaultLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.ShowNewFolderButton = true;
            DialogResult result = folderBrowserDialog1.ShowDialog();

            if (result == DialogResult.OK)
            {
                GlobalVariables.ReadINI();
                lbl_DefaultLocation.Text = folderBrowserDialog1.SelectedPath;
                // The label is updated before the database row. Single quotes in the path are
                // doubled, so a path such as D:\Team's backups stays inside the SQL string
                // literal.
                SQLCMD.executeNonQuery("update backup_setting set bs_manual_backup_default_location='" + 
                    lbl_DefaultLocation.Text.Replace("'", "''") + "' where bs_isserver=1"+ 
                    " and bs_system_id='" + NewVersionSystemID.get() + "'"
                    , GlobalVariables.SqlConnectionString, 500);
            }
        }

        private void but_BackupSaveToDefaultLocation_Click(object sender, EventArgs e)
        {
            // The default folder is used only if it exists on disk. An empty label or a missing
            // folder opens the set-default dialog instead, and no backup starts from that click.
            if (System.IO.Directory.Exists(lbl_DefaultLocation.Text))
            {
                this.Text = "Manual Backup Taken Please Wait.......";
                GlobalVariables.ReadINI();
                String strPath = GlobalVariables.installpath + "\\Bin\\Calleria.BackupNotify.exe";
                if (System.IO.File.Exists(strPath))
                {
                    // Same launch as the custom-location handler, with the default folder as the
                    // third '~'-separated part.
                    systemAPI.excuteRunProcessAsAdministrator(Path.Combine(GlobalVariables.installpath,
                        "Bin", "Calleria.BackupNotify.exe"),
                        "\"" + ServerURLKeys.Keys.Item1 + "~" + ServerURLKeys.Keys.Item2 + "~" + lbl_DefaultLocation.Text + "\"",
                        false);
                }
                else
                {
                    /* use below logic if backup notify is not there, because script is created inside the coding */
                    manualBackup mb = new manualBackup(lbl_DefaultLocation.Text, true, "");
                }
                but_Close_Click(but_Close, new EventArgs());
            }
            else
            {
                but_SetDefaultLocation_Click(but_SetDefaultLocation, new EventArgs());
            }
        }

        private void but_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lbl_DefaultLocation_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the label opens the default folder only when it exists; otherwise
            // nothing happens.
            if (Directory.Exists(lbl_DefaultLocation.Text))
            {
                Calleria.Tools.Common.systemAPI.OpenFolder(lbl_DefaultLocation.Text);
            }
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
            this.but_SetDefaultLocation = new System.Windows.Forms.Button();
            this.lbl_DefaultLocation = new System.Windows.Forms.Label();
            this.but_SaveToCustomLocation = new System.Windows.Forms.Button();
            this.but_BackupSaveToDefaultLocation = new System.Windows.Forms.Button();
            this.but_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // but_SetDefaultLocation
            // 
            this.but_SetDefaultLocation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_SetDefaultLocation.Location = new System.Drawing.Point(3, 1);
            this.but_SetDefaultLocation.Margin = new System.Windows.Forms.Padding(4);
            this.but_SetDefaultLocation.Name = "but_SetDefaultLocation";
            this.but_SetDefaultLocation.Size = new System.Drawing.Size(165, 65);
            this.but_SetDefaultLocation.TabIndex = 0;
            this.but_SetDefaultLocation.Text = "Set default location";
            this.but_SetDefaultLocation.UseVisualStyleBackColor = true;
            this.but_SetDefaultLocation.Click += new System.EventHandler(this.but_SetDefaultLocation_Click);
            // 
            // lbl_DefaultLocation
            // 
            this.lbl_DefaultLocation.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_DefaultLocation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lbl_DefaultLocation.Location = new System.Drawing.Point(169, 1);
            this.lbl_DefaultLocation.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbl_DefaultLocation.Name = "lbl_DefaultLocation";
            this.lbl_DefaultLocation.Size = new System.Drawing.Size(326, 64);
            this.lbl_DefaultLocation.TabIndex = 1;
            this.lbl_DefaultLocation.DoubleClick += new System.EventHandler(this.lbl_DefaultLocation_DoubleClick);
            // 
            // but_SaveToCustomLocation
            // 
            this.but_SaveToCustomLocation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_SaveToCustomLocation.Location = new System.Drawing.Point(167, 66);
            this.but_SaveToCustomLocation.Margin = new System.Windows.Forms.Padding(4);
            this.but_SaveToCustomLocation.Name = "but_SaveToCustomLocation";
            this.but_SaveToCustomLocation.Size = new System.Drawing.Size(165, 45);
            this.but_SaveToCustomLocation.TabIndex = 2;
            this.but_SaveToCustomLocation.Text = "Backup Save To Custom Location";
            this.but_SaveToCustomLocation.UseVisualStyleBackColor = true;
            this.but_SaveToCustomLocation.Click += new System.EventHandler(this.but_SaveToCustomLocation_Click);
            // 
            // but_BackupSaveToDefaultLocation
            // 
            this.but_BackupSaveToDefaultLocation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_BackupSaveToDefaultLocation.Location = new System.Drawing.Point(3, 66);
            this.but_BackupSaveToDefaultLocation.Margin = new System.Windows.Forms.Padding(4);
            this.but_BackupSaveToDefaultLocation.Name = "but_BackupSaveToDefaultLocation";
            this.but_BackupSaveToDefaultLocation.Size = new System.Drawing.Size(165, 45);
            this.but_BackupSaveToDefaultLocation.TabIndex = 3;
            this.but_BackupSaveToDefaultLocation.Text = "Backup Save To Default Location";
            this.but_BackupSaveToDefaultLocation.UseVisualStyleBackColor = true;
            this.but_BackupSaveToDefaultLocation.Click += new System.EventHandler(this.but_BackupSaveToDefaultLocation_Click);
            // 
            // but_Close
            // 
            this.but_Close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Close.Location = new System.Drawing.Point(331, 66);
            this.but_Close.Margin = new System.Windows.Forms.Padding(4);
            this.but_Close.Name = "but_Close";
            this.but_Close.Size = new System.Drawing.Size(165, 45);
            this.but_Close.TabIndex = 4;
            this.but_Close.Text = "Close";
            this.but_Close.UseVisualStyleBackColor = true;
            this.but_Close.Click += new System.EventHandler(this.but_Close_Click);
            // 
            // TakeManualBackup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Wheat;
            this.ClientSize = new System.Drawing.Size(495, 110);
            this.ControlBox = false;
            this.Controls.Add(this.but_Close);
            this.Controls.Add(this.but_BackupSaveToDefaultLocation);
            this.Controls.Add(this.but_SaveToCustomLocation);
            this.Controls.Add(this.lbl_DefaultLocation);
            this.Controls.Add(this.but_SetDefaultLocation);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TakeManualBackup";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Manual Backup Taken";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
