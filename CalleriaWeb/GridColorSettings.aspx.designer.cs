public partial class GridColorSettings
{
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblReportId;
    protected global::System.Web.UI.WebControls.Label lblTitle;
    protected global::System.Web.UI.WebControls.Label lblColorSettingType;
    protected global::System.Web.UI.WebControls.Label lblFB;
    protected global::System.Web.UI.WebControls.Label lblFI;
    protected global::System.Web.UI.WebControls.GridView gvReportTitle;
    protected global::System.Web.UI.WebControls.Button btnColorSettings;
    protected global::System.Web.UI.WebControls.Button btnColumnSettings;
    protected global::System.Web.UI.WebControls.MultiView MainView;
    protected global::System.Web.UI.WebControls.LinkButton btnHeaderColumn;
    protected global::System.Web.UI.WebControls.LinkButton lnkColumn;
    protected global::System.Web.UI.WebControls.LinkButton lnkGroup;
    protected global::System.Web.UI.WebControls.LinkButton lnkGroupTotal;
    protected global::System.Web.UI.WebControls.LinkButton lnkReportTotal;
    protected global::System.Web.UI.WebControls.LinkButton lnkRow;
    protected global::System.Web.UI.WebControls.LinkButton lnkColumnAlign;
    protected global::System.Web.UI.WebControls.Label lblFontColor;
    protected global::System.Web.UI.WebControls.TextBox txtFontColorM;
    protected global::System.Web.UI.WebControls.Label lblBackColor;
    protected global::System.Web.UI.WebControls.TextBox txtBackColorM;
    protected global::System.Web.UI.WebControls.Label lblBold;
    protected global::System.Web.UI.WebControls.CheckBox chkBoldM;
    protected global::System.Web.UI.WebControls.Label lblItalic;
    protected global::System.Web.UI.WebControls.CheckBox chkItalicM;
    protected global::System.Web.UI.WebControls.GridView gvReport;
    protected global::System.Web.UI.WebControls.GridView gvCustomColumn;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnDelete;
    protected global::System.Web.UI.WebControls.Button btnResetDefaultSetting;
    protected global::System.Web.UI.WebControls.Button btnClose;
}
