/*
 * Shows a fixed-size window with four buttons. Three of them each open a tool form modally over
 * this window, and the fourth closes the window. A tool form is created when its button is clicked
 * and is disposed by its using block once the dialog closes, so every click starts a fresh form.
 */
using System;
using System.Windows.Forms;

namespace Calleria.Shortcut
{
    /// <summary>
    /// The program's main window: one button per tool, each opening its form as a dialog.
    /// </summary>
    public class Shartcut : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Button but_PortListener;
        private Button but_WhoAccessMe;
        private Button but_TakeManualBackup;
        private Button but_Close;

        public Shartcut()
        {
            InitializeComponent();
        }

        private void but_PortListener_Click(object sender, EventArgs e)
        {
            using (PortListener pl = new PortListener())
            {
                // ShowDialog blocks until the tool form closes, so the using block disposes it
                // only after the user is done with it; passing this makes this window the dialog's
                // owner.
                pl.ShowDialog(this);
            }
        }

        private void but_WhoAccessMe_Click(object sender, EventArgs e)
        {
            using (WhoAccessMe wam = new WhoAccessMe())
            {
                wam.ShowDialog(this);
            }
        }

        private void but_TakeManualBackup_Click(object sender, EventArgs e)
        {
            using (TakeManualBackup tmb = new TakeManualBackup())
            {
                tmb.ShowDialog(this);
            }
        }

        private void but_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When disposing explicitly, releases the designer container first, then lets the base
        /// form release its controls.
        /// </summary>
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
            this.but_PortListener = new System.Windows.Forms.Button();
            this.but_WhoAccessMe = new System.Windows.Forms.Button();
            this.but_TakeManualBackup = new System.Windows.Forms.Button();
            this.but_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // but_PortListener
            // 
            this.but_PortListener.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_PortListener.Location = new System.Drawing.Point(3, 1);
            this.but_PortListener.Margin = new System.Windows.Forms.Padding(4);
            this.but_PortListener.Name = "but_PortListener";
            this.but_PortListener.Size = new System.Drawing.Size(165, 65);
            this.but_PortListener.TabIndex = 0;
            this.but_PortListener.Text = "Port Listener";
            this.but_PortListener.UseVisualStyleBackColor = true;
            this.but_PortListener.Click += new System.EventHandler(this.but_PortListener_Click);
            // 
            // but_WhoAccessMe
            // 
            this.but_WhoAccessMe.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_WhoAccessMe.Location = new System.Drawing.Point(167, 1);
            this.but_WhoAccessMe.Margin = new System.Windows.Forms.Padding(4);
            this.but_WhoAccessMe.Name = "but_WhoAccessMe";
            this.but_WhoAccessMe.Size = new System.Drawing.Size(165, 65);
            this.but_WhoAccessMe.TabIndex = 1;
            this.but_WhoAccessMe.Text = "Who Access Me";
            this.but_WhoAccessMe.UseVisualStyleBackColor = true;
            this.but_WhoAccessMe.Click += new System.EventHandler(this.but_WhoAccessMe_Click);
            // 
            // but_TakeManualBackup
            // 
            this.but_TakeManualBackup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_TakeManualBackup.Location = new System.Drawing.Point(331, 1);
            this.but_TakeManualBackup.Margin = new System.Windows.Forms.Padding(4);
            this.but_TakeManualBackup.Name = "but_TakeManualBackup";
            this.but_TakeManualBackup.Size = new System.Drawing.Size(165, 65);
            this.but_TakeManualBackup.TabIndex = 2;
            this.but_TakeManualBackup.Text = "Take Manual Backup";
            this.but_TakeManualBackup.UseVisualStyleBackColor = true;
            this.but_TakeManualBackup.Click += new System.EventHandler(this.but_TakeManualBackup_Click);
            // 
            // but_Close
            // 
            this.but_Close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Close.Location = new System.Drawing.Point(331, 66);
            this.but_Close.Margin = new System.Windows.Forms.Padding(4);
            this.but_Close.Name = "but_Close";
            this.but_Close.Size = new System.Drawing.Size(165, 45);
            this.but_Close.TabIndex = 3;
            this.but_Close.Text = "Close";
            this.but_Close.UseVisualStyleBackColor = true;
            this.but_Close.Click += new System.EventHandler(this.but_Close_Click);
            // 
            // Shartcut
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Wheat;
            this.ClientSize = new System.Drawing.Size(499, 114);
            this.Controls.Add(this.but_Close);
            this.Controls.Add(this.but_TakeManualBackup);
            this.Controls.Add(this.but_WhoAccessMe);
            this.Controls.Add(this.but_PortListener);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "Shartcut";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Calleria Shortcut";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
