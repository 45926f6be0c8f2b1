/*
 * Runs a two-step licence surrender against the CRM server: a first request with an empty OTP,
 * then, once that succeeds, a second one carrying the OTP typed into the newly enabled text box.
 * Both requests go through crmSurrender, which turns a missing or Error reply into a message on
 * the label and in a dialog and returns null, so each button handler acts only on a non-null
 * reply. When the window opens with surrenderLicense true, the first request is sent as soon as it
 * is shown. activationStatus turns true only when a submitted OTP is accepted, just before the
 * window closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calleria.Activation
{
    /// <summary>
    /// Surrenders the licence from the system it is registered on, so it can be used on this one:
    /// the CRM server sends an OTP to the registered mobile and the OTP typed here confirms the
    /// surrender. activationStatus is true only when the CRM server accepted the OTP.
    /// </summary>
    public class SurrenderRequestWindow : Form
    {
        public bool activationStatus = false;

        private bool _SurrenderLicense;
        private string _CustomerId;
        private bool _StandbyServer;
        private int _CRMCategoryID;
        private int _StandbyServerIndex;

        private Label lbl_Message;
        private TextBox txt_OTP;
        private Button but_SendOTP;
        private Button but_Submit;
        private Button but_Cancel;

        public SurrenderRequestWindow(bool surrenderLicense, string customerId, bool standbyServer, int crmCategoryId, int standbyServerIndex)
        {
            _SurrenderLicense = surrenderLicense;
            _CustomerId = customerId;
            _StandbyServer = standbyServer;
            _CRMCategoryID = crmCategoryId;
            _StandbyServerIndex = standbyServerIndex;

            InitializeComponent();
        }

        /// <summary>
        /// Sends the CRM request and returns its answer; a refusal (Error) is shown and gives null.
        /// </summary>
        private objActivationResponce crmSurrender(string otp)
        {
            try
            {
                // A null parse and an Error reply both go through the throw below, so they share
                // the catch's message path.
                objActivationResponce responce = CRMDataContract.json_To_objActivationResponce(CRMServerRequest.surrenderLicense(_CustomerId, otp));
                if (responce == null || responce.Error)
                {
                    throw new Exception((responce == null) ? "No reply from the CRM server." : responce.Message);
                }
                return responce;
            }
            catch (Exception ex)
            {
                lbl_Message.Text = "Surrender request failed. " + ex.Message;
                MessageBox.Show(lbl_Message.Text, CalleriaSoft.aboutCalleria.messageBoxCompanyName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
        }

        private void but_SendOTP_Click(object sender, EventArgs e)
        {
            // On failure the OTP box and Submit stay disabled, so no OTP can be submitted before a
            // send succeeds.
            if (crmSurrender("") != null)
            {
                lbl_Message.Text = "OTP sent to the registered mobile number. Enter the OTP and submit.";
                txt_OTP.Enabled = true;
                but_Submit.Enabled = true;
                txt_OTP.Focus();
            }
        }

        private void but_Submit_Click(object sender, EventArgs e)
        {
            // Trimmed, so blank input is refused here without a CRM request.
            if (txt_OTP.Text.Trim().Length == 0)
            {
                lbl_Message.Text = "Enter the OTP sent to the registered mobile number.";
                return;
            }
            if (crmSurrender(txt_OTP.Text.Trim()) != null)
            {
                activationStatus = true;
                Close();
            }
        }

        private void but_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SurrenderRequestWindow_Shown(object sender, EventArgs e)
        {
            if (_SurrenderLicense)
            {
                // Shown fires after the controls are created, so the handler can update them.
                but_SendOTP_Click(but_SendOTP, e);
            }
        }

        private void InitializeComponent()
        {
            this.lbl_Message = new Label();
            this.txt_OTP = new TextBox();
            this.but_SendOTP = new Button();
            this.but_Submit = new Button();
            this.but_Cancel = new Button();
            this.SuspendLayout();

            this.lbl_Message.Location = new Point(12, 12);
            this.lbl_Message.Size = new Size(360, 48);
            this.lbl_Message.Text = "Customer ID " + _CustomerId + ": licence surrender.";

            this.txt_OTP.Location = new Point(12, 68);
            this.txt_OTP.Size = new Size(360, 23);
            this.txt_OTP.Enabled = false;

            this.but_SendOTP.Location = new Point(12, 104);
            this.but_SendOTP.Size = new Size(112, 30);
            this.but_SendOTP.Text = "Send OTP";
            this.but_SendOTP.Click += new EventHandler(this.but_SendOTP_Click);

            this.but_Submit.Location = new Point(136, 104);
            this.but_Submit.Size = new Size(112, 30);
            this.but_Submit.Text = "Submit";
            this.but_Submit.Enabled = false;
            this.but_Submit.Click += new EventHandler(this.but_Submit_Click);

            this.but_Cancel.Location = new Point(260, 104);
            this.but_Cancel.Size = new Size(112, 30);
            this.but_Cancel.Text = "Cancel";
            this.but_Cancel.Click += new EventHandler(this.but_Cancel_Click);

            this.CancelButton = this.but_Cancel;
            this.ClientSize = new Size(384, 146);
            this.Controls.Add(this.lbl_Message);
            this.Controls.Add(this.txt_OTP);
            this.Controls.Add(this.but_SendOTP);
            this.Controls.Add(this.but_Submit);
            this.Controls.Add(this.but_Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Surrender Licence";
            this.TopMost = true;
            this.Shown += new EventHandler(this.SurrenderRequestWindow_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
