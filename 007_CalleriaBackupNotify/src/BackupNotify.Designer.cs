namespace Calleria.BackupNotify
{
    partial class BackupNotify
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupNotify));
            this.lbl_Message = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.ni_Stop = new System.Windows.Forms.NotifyIcon(this.components);
            this.ni_Backup = new System.Windows.Forms.NotifyIcon(this.components);
            this.ni_Disable = new System.Windows.Forms.NotifyIcon(this.components);
            this.spc_Main = new System.Windows.Forms.SplitContainer();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.but_HideWindow = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lbl_Title = new System.Windows.Forms.Label();
            this.ni_Reminder = new System.Windows.Forms.NotifyIcon(this.components);
            this.timerInWindowScroll = new System.Windows.Forms.Timer(this.components);
            this.timerOutWindowScroll = new System.Windows.Forms.Timer(this.components);
            this.timerWindowDelayAndOut = new System.Windows.Forms.Timer(this.components);
            this.timer_AutoSecondsScroll = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).BeginInit();
            this.spc_Main.Panel1.SuspendLayout();
            this.spc_Main.Panel2.SuspendLayout();
            this.spc_Main.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_Message
            // 
            this.lbl_Message.BackColor = System.Drawing.Color.Turquoise;
            this.lbl_Message.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbl_Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_Message.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lbl_Message.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Message.ForeColor = System.Drawing.Color.Black;
            this.lbl_Message.Location = new System.Drawing.Point(0, 0);
            this.lbl_Message.Name = "lbl_Message";
            this.lbl_Message.Size = new System.Drawing.Size(421, 108);
            this.lbl_Message.TabIndex = 0;
            this.lbl_Message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // trayIcon
            // 
            this.trayIcon.Visible = true;
            this.trayIcon.Click += new System.EventHandler(this.trayIcon_Click);
            // 
            // ni_Stop
            // 
            this.ni_Stop.Icon = ((System.Drawing.Icon)(resources.GetObject("ni_Stop.Icon")));
            // 
            // ni_Backup
            // 
            this.ni_Backup.Icon = ((System.Drawing.Icon)(resources.GetObject("ni_Backup.Icon")));
            // 
            // ni_Disable
            // 
            this.ni_Disable.Icon = ((System.Drawing.Icon)(resources.GetObject("ni_Disable.Icon")));
            // 
            // spc_Main
            // 
            this.spc_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_Main.IsSplitterFixed = true;
            this.spc_Main.Location = new System.Drawing.Point(0, 0);
            this.spc_Main.Name = "spc_Main";
            this.spc_Main.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_Main.Panel1
            // 
            this.spc_Main.Panel1.Controls.Add(this.progressBar1);
            this.spc_Main.Panel1.Controls.Add(this.but_HideWindow);
            this.spc_Main.Panel1.Controls.Add(this.lbl_Title);
            // 
            // spc_Main.Panel2
            // 
            this.spc_Main.Panel2.Controls.Add(this.lbl_Message);
            this.spc_Main.Size = new System.Drawing.Size(421, 151);
            this.spc_Main.SplitterDistance = 42;
            this.spc_Main.SplitterWidth = 1;
            this.spc_Main.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(0, 36);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(421, 6);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // but_HideWindow
            // 
            this.but_HideWindow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_HideWindow.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.but_HideWindow.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_HideWindow.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_HideWindow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_HideWindow.ImageIndex = 0;
            this.but_HideWindow.ImageList = this.imageList1;
            this.but_HideWindow.Location = new System.Drawing.Point(381, 1);
            this.but_HideWindow.Name = "but_HideWindow";
            this.but_HideWindow.Size = new System.Drawing.Size(38, 35);
            this.but_HideWindow.TabIndex = 2;
            this.but_HideWindow.UseVisualStyleBackColor = true;
            this.but_HideWindow.Click += new System.EventHandler(this.but_HideWindow_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "if_close2_1814078.ico");
            // 
            // lbl_Title
            // 
            this.lbl_Title.BackColor = System.Drawing.Color.PaleTurquoise;
            this.lbl_Title.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbl_Title.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_Title.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lbl_Title.Font = new System.Drawing.Font("Verdana", 12F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Title.ForeColor = System.Drawing.Color.Black;
            this.lbl_Title.Location = new System.Drawing.Point(0, 0);
            this.lbl_Title.Name = "lbl_Title";
            this.lbl_Title.Size = new System.Drawing.Size(421, 42);
            this.lbl_Title.TabIndex = 1;
            this.lbl_Title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ni_Reminder
            // 
            this.ni_Reminder.Icon = ((System.Drawing.Icon)(resources.GetObject("ni_Reminder.Icon")));
            // 
            // timerInWindowScroll
            // 
            this.timerInWindowScroll.Tick += new System.EventHandler(this.timerInWindowScroll_Tick);
            // 
            // timerOutWindowScroll
            // 
            this.timerOutWindowScroll.Tick += new System.EventHandler(this.timerOutWindowScroll_Tick);
            // 
            // timerWindowDelayAndOut
            // 
            this.timerWindowDelayAndOut.Interval = 5000;
            this.timerWindowDelayAndOut.Tick += new System.EventHandler(this.timerWindowDelayAndOut_Tick);
            // 
            // timer_AutoSecondsScroll
            // 
            this.timer_AutoSecondsScroll.Interval = 30000;
            this.timer_AutoSecondsScroll.Tick += new System.EventHandler(this.timer_AutoSecondsScroll_Tick);
            // 
            // BackupNotify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(421, 151);
            this.ControlBox = false;
            this.Controls.Add(this.spc_Main);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupNotify";
            this.Opacity = 0.8;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BackupNotify_Load);
            this.Shown += new System.EventHandler(this.BackupNotify_Shown);
            this.spc_Main.Panel1.ResumeLayout(false);
            this.spc_Main.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).EndInit();
            this.spc_Main.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


        private System.Windows.Forms.Label lbl_Message;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.NotifyIcon ni_Stop;
        private System.Windows.Forms.NotifyIcon ni_Backup;
        private System.Windows.Forms.NotifyIcon ni_Disable;
        private System.Windows.Forms.SplitContainer spc_Main;
        private System.Windows.Forms.NotifyIcon ni_Reminder;
        private System.Windows.Forms.Label lbl_Title;
        private System.Windows.Forms.Button but_HideWindow;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Timer timerInWindowScroll;
        private System.Windows.Forms.Timer timerOutWindowScroll;
        private System.Windows.Forms.Timer timerWindowDelayAndOut;
        private System.Windows.Forms.Timer timer_AutoSecondsScroll;
        private System.Windows.Forms.ProgressBar progressBar1;
    }
}
