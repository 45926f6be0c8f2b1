/*
 * A fixed-size window that shows the machine's name, local IP, internet IP and whether that
 * internet IP passed a remote static check, followed by a grid of port details and the firewall's
 * on/off state, with a read-only log box at the bottom. The constructor fills the identity labels
 * and then calls loadSetting, which binds the grid and reads the firewall state. Both link labels
 * share one click handler, which either toggles the firewall and reloads or just reloads. Clicking
 * a Port Forwarding cell runs a remote test only when the static label reads "Yes". The test's
 * outcome is stored in the cell's Value and Tag, and the row click handler later echoes that Tag
 * into the log.
 */
namespace Calleria.Shortcut
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using Calleria.Tools.Common;

    public class PortListener : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Firewall state as read by the last loadSetting; the toggle request sends its negation,
        /// so it is only correct after loadSetting has refreshed it.
        /// </summary>
        private bool _FirewallStatus;

        private DataGridView dgv_Port;
        private SplitContainer spc_Main;

        private TextBox txtLog;
        private SplitContainer spc_FirewallStatus_PortList;
        private LinkLabel lnklbl_FirewallStatus;
        private LinkLabel lnk_Reload;
        private SplitContainer spc_SystemDetail_FirewallOnOff;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label lbl_InternetIP;
        private Label lbl_LocalIP;
        private Label lbl_SystemName;
        private Label label4;
        private Label lbl_InternetIPIsStatic;


        public PortListener()
        {
            this.InitializeComponent();
            // Resize does not fire until the size changes, so the handler is called directly to
            // apply the fixed size before the form is first shown.
            this.PortListener_Resize(this, new System.EventArgs());
            lnklbl_FirewallStatus.LinkClicked +=
                new System.Windows.Forms.LinkLabelLinkClickedEventHandler(
                    this.LinkLabel_LinkClicked);

            lnk_Reload.LinkClicked +=
                new System.Windows.Forms.LinkLabelLinkClickedEventHandler(
                    this.LinkLabel_LinkClicked);

            lbl_SystemName.Text = System.Environment.MachineName;
            lbl_LocalIP.Text = new common().getCurrentSystemPraimaryIP().ToString();
            lbl_InternetIP.Text = InternetCommon.GetInternetIP();
            // "No" is set before the test: a throwing test leaves "No" and a completed one sets
            // "Yes", and the Port Forwarding click later compares against exactly this text.
            lbl_InternetIPIsStatic.Text = "No";
            try
            {
                Calleria.Activation.CRMServerRequest.InternetStaticIPTester(lbl_InternetIP.Text);
                lbl_InternetIPIsStatic.Text = "Yes";
            }
            catch { }
            this.loadSetting();
        }

        private void loadSetting()
        {
            // Both links stay disabled while the grid and status load so no second reload or
            // toggle can start meanwhile; finally re-enables them even when loading fails.
            lnk_Reload.Enabled = false;
            lnklbl_FirewallStatus.Enabled = false;
            try
            {


                this.dgv_Port.DataSource = new WindowsFirewall().PortDetail(); //WindowsFirewall

                dgv_Port.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                
                // These names must match columns in the PortDetail result; ErrorLog is hidden here
                // but still feeds txtLog through the row handlers.
                dgv_Port.Columns["Firewall Rule Name TCP"].Visible = false;
                dgv_Port.Columns["Firewall Rule Name UDP"].Visible = false;
                dgv_Port.Columns["ErrorLog"].Visible = false;

                foreach (System.Windows.Forms.DataGridViewColumn dc in dgv_Port.Columns)
                {
                    dc.DefaultCellStyle.Alignment =DataGridViewContentAlignment.MiddleCenter;
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }

                dgv_Port.Columns["Port Forwarding"].DefaultCellStyle.ForeColor = Color.Blue;
                dgv_Port.Columns["Port Forwarding"].DefaultCellStyle.Font = new Font("Vardana", 10, FontStyle.Italic | FontStyle.Underline);

                // Any exception from binding or from reading the status is caught below, so the
                // old label colour and the old cached state stay as they were.
                this._FirewallStatus = new WindowsFirewall().FirewallStatus();

                if (this._FirewallStatus)
                {
                    this.lnklbl_FirewallStatus.BackColor = Color.DarkGreen;
                    this.lnklbl_FirewallStatus.Text = "Firewall Current Status is ON";
                }
                else
                {
                    this.lnklbl_FirewallStatus.BackColor = Color.Red;
                    this.lnklbl_FirewallStatus.Text = "Firewall Current Status is OFF";
                }


            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message, aboutCalleria.messageBoxCompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                lnk_Reload.Enabled = true;
                lnklbl_FirewallStatus.Enabled = true;
            }
        }

        private void dgv_Port_MouseClick(object sender, MouseEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            if (dgv.CurrentRow == null)
                return;

            // Tag holds the failure text written by a Port Forwarding check; a null or empty Tag
            // adds nothing. With ErrorLog "x" and a Tag of "Port Forwarding Checking return
            // message is y", the log shows "x" and then that message on a second line.
            string tmp = dgv.CurrentRow.Cells["Port Forwarding"].Tag == null ? "" : dgv.CurrentRow.Cells["Port Forwarding"].Tag.ToString();

            txtLog.Text = dgv.CurrentRow.Cells["ErrorLog"].Value.ToString() + (tmp.Length>0 ? Environment.NewLine + tmp : "");
        }

        /// <summary>
        /// Unlike the mouse handler, keyboard navigation shows only the ErrorLog text, never the
        /// Tag.
        /// </summary>
        private void dgv_Port_KeyDown(object sender, KeyEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            if (dgv.CurrentRow == null)
                return;
            txtLog.Text = dgv.CurrentRow.Cells["ErrorLog"].Value.ToString();
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;

            if (cb.Checked)
            {
                cb.BackColor = Color.ForestGreen; ;
            }
            else
            {
                cb.BackColor = Color.Red; ;
            }
        }

        /// <summary>
        /// Shared by both links and told apart by reference. Because loadSetting catches its own
        /// errors, the catch here mainly sees a failing FirewallTurnOnOff, in which case the reload
        /// is skipped and the cached state is kept.
        /// </summary>
        private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.lnk_Reload.Enabled = false;
            lnklbl_FirewallStatus.Enabled = false;

            try
            {
                LinkLabel ll = (LinkLabel)sender;
                if (ll == this.lnklbl_FirewallStatus)
                {
                    new WindowsFirewall().FirewallTurnOnOff(!this._FirewallStatus);
                    this.loadSetting();
                }
                else if (ll == this.lnk_Reload)
                {
                    this.loadSetting();
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message, aboutCalleria.messageBoxCompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.lnk_Reload.Enabled = true;
                lnklbl_FirewallStatus.Enabled = true;
            }

        }

       

        /// <summary>
        /// Every resize snaps the outer size back to 900x428, which keeps the designer's 889x390
        /// client layout fixed.
        /// </summary>
        private void PortListener_Resize(object sender, EventArgs e)
        {
            base.Width = 900;
            base.Height = 428;
        }

        /// <summary>
        /// The hand cursor marks only the Port Forwarding cells as clickable; leaving any cell
        /// restores the default.
        /// </summary>
        private void dgv_Port_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (dgv_Port.Columns[e.ColumnIndex].Name.Equals("Port Forwarding"))
            {
                dgv_Port.Cursor = Cursors.Hand;
                
            }
        }

        private void dgv_Port_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            dgv_Port.Cursor = Cursors.Default;
        }

        private void dgv_Port_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // RowIndex -1 is the header row, so header clicks are skipped. The test receives the
            // internet IP and the row's Assign Port value. On success it writes "Open" and clears
            // the Tag; on an exception it writes "Close", stores the message in the Tag and shows
            // it at once.
            if (e.RowIndex >= 0 && dgv_Port.Columns[e.ColumnIndex].Name.Equals("Port Forwarding") && lbl_InternetIPIsStatic.Text.Equals("Yes"))
            {
                try
                {
                    Calleria.Activation.CRMServerRequest.PortForwardingTester(lbl_InternetIP.Text, dgv_Port.Rows[e.RowIndex].Cells["Assign Port"].Value.ToString());
                    dgv_Port.Rows[e.RowIndex].Cells["Port Forwarding"].Value="Open";
                    dgv_Port.Rows[e.RowIndex].Cells["Port Forwarding"].Tag ="";
                }
                catch (Exception exp)
                { 
                    dgv_Port.Rows[e.RowIndex].Cells["Port Forwarding"].Value="Close";
                    dgv_Port.Rows[e.RowIndex].Cells["Port Forwarding"].Tag = "Port Forwarding Checking return message is " + exp.Message;
                    txtLog.Text = dgv_Port.Rows[e.RowIndex].Cells["Port Forwarding"].Tag.ToString();
                }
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

        /// <summary>
        /// Three horizontal split containers with fixed splitters stack a link strip, a two-row
        /// table of four caption/value pairs, the port grid and the log box. The constructor
        /// replaces the value labels' initial texts.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgv_Port = new System.Windows.Forms.DataGridView();
            this.spc_Main = new System.Windows.Forms.SplitContainer();
            this.spc_FirewallStatus_PortList = new System.Windows.Forms.SplitContainer();
            this.lnk_Reload = new System.Windows.Forms.LinkLabel();
            this.lnklbl_FirewallStatus = new System.Windows.Forms.LinkLabel();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.spc_SystemDetail_FirewallOnOff = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lbl_InternetIP = new System.Windows.Forms.Label();
            this.lbl_LocalIP = new System.Windows.Forms.Label();
            this.lbl_SystemName = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lbl_InternetIPIsStatic = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Port)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).BeginInit();
            this.spc_Main.Panel1.SuspendLayout();
            this.spc_Main.Panel2.SuspendLayout();
            this.spc_Main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_FirewallStatus_PortList)).BeginInit();
            this.spc_FirewallStatus_PortList.Panel1.SuspendLayout();
            this.spc_FirewallStatus_PortList.Panel2.SuspendLayout();
            this.spc_FirewallStatus_PortList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_SystemDetail_FirewallOnOff)).BeginInit();
            this.spc_SystemDetail_FirewallOnOff.Panel1.SuspendLayout();
            this.spc_SystemDetail_FirewallOnOff.Panel2.SuspendLayout();
            this.spc_SystemDetail_FirewallOnOff.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgv_Port
            // 
            this.dgv_Port.AllowUserToAddRows = false;
            this.dgv_Port.AllowUserToDeleteRows = false;
            this.dgv_Port.AllowUserToResizeColumns = false;
            this.dgv_Port.AllowUserToResizeRows = false;
            this.dgv_Port.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_Port.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_Port.Location = new System.Drawing.Point(0, 0);
            this.dgv_Port.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.dgv_Port.MultiSelect = false;
            this.dgv_Port.Name = "dgv_Port";
            this.dgv_Port.ReadOnly = true;
            this.dgv_Port.RowHeadersVisible = false;
            this.dgv_Port.ShowCellErrors = false;
            this.dgv_Port.ShowCellToolTips = false;
            this.dgv_Port.ShowEditingIcon = false;
            this.dgv_Port.ShowRowErrors = false;
            this.dgv_Port.Size = new System.Drawing.Size(889, 167);
            this.dgv_Port.TabIndex = 0;
            this.dgv_Port.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgv_Port_CellMouseClick);
            this.dgv_Port.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_Port_CellMouseEnter);
            this.dgv_Port.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_Port_CellMouseLeave);
            this.dgv_Port.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgv_Port_KeyDown);
            this.dgv_Port.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dgv_Port_MouseClick);
            // 
            // spc_Main
            // 
            this.spc_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_Main.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.spc_Main.IsSplitterFixed = true;
            this.spc_Main.Location = new System.Drawing.Point(0, 0);
            this.spc_Main.Name = "spc_Main";
            this.spc_Main.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_Main.Panel1
            // 
            this.spc_Main.Panel1.Controls.Add(this.spc_FirewallStatus_PortList);
            // 
            // spc_Main.Panel2
            // 
            this.spc_Main.Panel2.Controls.Add(this.txtLog);
            this.spc_Main.Size = new System.Drawing.Size(889, 390);
            this.spc_Main.SplitterDistance = 241;
            this.spc_Main.SplitterWidth = 1;
            this.spc_Main.TabIndex = 1;
            // 
            // spc_FirewallStatus_PortList
            // 
            this.spc_FirewallStatus_PortList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_FirewallStatus_PortList.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_FirewallStatus_PortList.IsSplitterFixed = true;
            this.spc_FirewallStatus_PortList.Location = new System.Drawing.Point(0, 0);
            this.spc_FirewallStatus_PortList.Name = "spc_FirewallStatus_PortList";
            this.spc_FirewallStatus_PortList.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_FirewallStatus_PortList.Panel1
            // 
            this.spc_FirewallStatus_PortList.Panel1.Controls.Add(this.spc_SystemDetail_FirewallOnOff);
            // 
            // spc_FirewallStatus_PortList.Panel2
            // 
            this.spc_FirewallStatus_PortList.Panel2.Controls.Add(this.dgv_Port);
            this.spc_FirewallStatus_PortList.Size = new System.Drawing.Size(889, 241);
            this.spc_FirewallStatus_PortList.SplitterDistance = 70;
            this.spc_FirewallStatus_PortList.TabIndex = 1;
            // 
            // lnk_Reload
            // 
            this.lnk_Reload.ActiveLinkColor = System.Drawing.Color.White;
            this.lnk_Reload.BackColor = System.Drawing.Color.DarkSlateGray;
            this.lnk_Reload.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lnk_Reload.Dock = System.Windows.Forms.DockStyle.Left;
            this.lnk_Reload.LinkColor = System.Drawing.Color.White;
            this.lnk_Reload.Location = new System.Drawing.Point(0, 0);
            this.lnk_Reload.Name = "lnk_Reload";
            this.lnk_Reload.Size = new System.Drawing.Size(95, 30);
            this.lnk_Reload.TabIndex = 1;
            this.lnk_Reload.TabStop = true;
            this.lnk_Reload.Tag = "";
            this.lnk_Reload.Text = "Reload data";
            this.lnk_Reload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lnklbl_FirewallStatus
            // 
            this.lnklbl_FirewallStatus.ActiveLinkColor = System.Drawing.Color.White;
            this.lnklbl_FirewallStatus.BackColor = System.Drawing.Color.Red;
            this.lnklbl_FirewallStatus.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lnklbl_FirewallStatus.Dock = System.Windows.Forms.DockStyle.Right;
            this.lnklbl_FirewallStatus.LinkColor = System.Drawing.Color.White;
            this.lnklbl_FirewallStatus.Location = new System.Drawing.Point(653, 0);
            this.lnklbl_FirewallStatus.Name = "lnklbl_FirewallStatus";
            this.lnklbl_FirewallStatus.Size = new System.Drawing.Size(236, 30);
            this.lnklbl_FirewallStatus.TabIndex = 0;
            this.lnklbl_FirewallStatus.TabStop = true;
            this.lnklbl_FirewallStatus.Tag = "";
            this.lnklbl_FirewallStatus.Text = "Firewall Current Status is OFF";
            this.lnklbl_FirewallStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtLog
            // 
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(0, 0);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.Size = new System.Drawing.Size(889, 148);
            this.txtLog.TabIndex = 0;
            // 
            // spc_SystemDetail_FirewallOnOff
            // 
            this.spc_SystemDetail_FirewallOnOff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_SystemDetail_FirewallOnOff.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_SystemDetail_FirewallOnOff.IsSplitterFixed = true;
            this.spc_SystemDetail_FirewallOnOff.Location = new System.Drawing.Point(0, 0);
            this.spc_SystemDetail_FirewallOnOff.Name = "spc_SystemDetail_FirewallOnOff";
            this.spc_SystemDetail_FirewallOnOff.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_SystemDetail_FirewallOnOff.Panel1
            // 
            this.spc_SystemDetail_FirewallOnOff.Panel1.Controls.Add(this.lnk_Reload);
            this.spc_SystemDetail_FirewallOnOff.Panel1.Controls.Add(this.lnklbl_FirewallStatus);
            // 
            // spc_SystemDetail_FirewallOnOff.Panel2
            // 
            this.spc_SystemDetail_FirewallOnOff.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.spc_SystemDetail_FirewallOnOff.Size = new System.Drawing.Size(889, 70);
            this.spc_SystemDetail_FirewallOnOff.SplitterDistance = 30;
            this.spc_SystemDetail_FirewallOnOff.SplitterWidth = 1;
            this.spc_SystemDetail_FirewallOnOff.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 233F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 48.80478F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 51.19522F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 178F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label3, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbl_InternetIP, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbl_LocalIP, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbl_SystemName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label4, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbl_InternetIPIsStatic, 3, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(889, 39);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.LightSeaGreen;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(236, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(227, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Local IP";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.LightSeaGreen;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(227, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "System Name";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.LightSeaGreen;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(469, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(238, 19);
            this.label3.TabIndex = 2;
            this.label3.Text = "Internet IP";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_InternetIP
            // 
            this.lbl_InternetIP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_InternetIP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_InternetIP.Location = new System.Drawing.Point(469, 19);
            this.lbl_InternetIP.Name = "lbl_InternetIP";
            this.lbl_InternetIP.Size = new System.Drawing.Size(238, 20);
            this.lbl_InternetIP.TabIndex = 3;
            this.lbl_InternetIP.Text = "0.0.0.0";
            this.lbl_InternetIP.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_LocalIP
            // 
            this.lbl_LocalIP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_LocalIP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_LocalIP.Location = new System.Drawing.Point(236, 19);
            this.lbl_LocalIP.Name = "lbl_LocalIP";
            this.lbl_LocalIP.Size = new System.Drawing.Size(227, 20);
            this.lbl_LocalIP.TabIndex = 4;
            this.lbl_LocalIP.Text = "0.0.0.0";
            this.lbl_LocalIP.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_SystemName
            // 
            this.lbl_SystemName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_SystemName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_SystemName.Location = new System.Drawing.Point(3, 19);
            this.lbl_SystemName.Name = "lbl_SystemName";
            this.lbl_SystemName.Size = new System.Drawing.Size(227, 20);
            this.lbl_SystemName.TabIndex = 5;
            this.lbl_SystemName.Text = "localhost";
            this.lbl_SystemName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.LightSeaGreen;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(713, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(173, 19);
            this.label4.TabIndex = 6;
            this.label4.Text = "Internet IP Is Static";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_InternetIPIsStatic
            // 
            this.lbl_InternetIPIsStatic.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_InternetIPIsStatic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_InternetIPIsStatic.Location = new System.Drawing.Point(713, 19);
            this.lbl_InternetIPIsStatic.Name = "lbl_InternetIPIsStatic";
            this.lbl_InternetIPIsStatic.Size = new System.Drawing.Size(173, 20);
            this.lbl_InternetIPIsStatic.TabIndex = 7;
            this.lbl_InternetIPIsStatic.Text = "No";
            this.lbl_InternetIPIsStatic.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PortListener
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(889, 390);
            this.Controls.Add(this.spc_Main);
            this.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortListener";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Port Listener";
            this.Resize += new System.EventHandler(this.PortListener_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Port)).EndInit();
            this.spc_Main.Panel1.ResumeLayout(false);
            this.spc_Main.Panel2.ResumeLayout(false);
            this.spc_Main.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).EndInit();
            this.spc_Main.ResumeLayout(false);
            this.spc_FirewallStatus_PortList.Panel1.ResumeLayout(false);
            this.spc_FirewallStatus_PortList.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_FirewallStatus_PortList)).EndInit();
            this.spc_FirewallStatus_PortList.ResumeLayout(false);
            this.spc_SystemDetail_FirewallOnOff.Panel1.ResumeLayout(false);
            this.spc_SystemDetail_FirewallOnOff.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_SystemDetail_FirewallOnOff)).EndInit();
            this.spc_SystemDetail_FirewallOnOff.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }

}
