<%@ Page Language="C#" MasterPageFile="~/dashboard.Master" AutoEventWireup="true" Inherits="GridColorSettings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <asp:Label ID="lblReportId" runat="server" Style="display:none" />
    <asp:Label ID="lblColorSettingType" runat="server" Style="display:none" />
    <asp:Label ID="lblFB" runat="server" Style="display:none" />
    <asp:Label ID="lblFI" runat="server" Style="display:none" />
    <h3>Report: <asp:Label ID="lblTitle" runat="server" /></h3>
    <asp:GridView ID="gvReportTitle" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowCommand="gvReportTitle_RowCommand">
        <Columns>
            <asp:TemplateField HeaderText="Report">
                <ItemTemplate>
                    <asp:CheckBox ID="chkRowReport" runat="server" />
                    <asp:Label ID="lblWrhID" runat="server" Text='<%# Eval("wrh_id") %>' Style="display:none" />
                    <asp:LinkButton ID="lnkReport" runat="server" CommandName="SelectReport" CommandArgument='<%# Eval("wrh_id") + ";" + Eval("wrh_name") %>' Text='<%# Eval("wrh_name") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Button ID="btnColorSettings" runat="server" Text="Color Settings" OnClick="btnColorSettings_Click" />
    <asp:Button ID="btnColumnSettings" runat="server" Text="Column Settings" OnClick="btnColumnSettings_Click" />
    <asp:MultiView ID="MainView" runat="server">
        <asp:View ID="ColorView" runat="server">
            <asp:LinkButton ID="btnHeaderColumn" runat="server" Text="Column Group Header" OnClick="btnHeaderColumn_Click" CssClass="btn" />
            <asp:LinkButton ID="lnkColumn" runat="server" Text="Column Header" OnClick="lnkColumn_Click" CssClass="btn" />
            <asp:LinkButton ID="lnkGroup" runat="server" Text="Group" OnClick="lnkGroup_Click" CssClass="btn" />
            <asp:LinkButton ID="lnkGroupTotal" runat="server" Text="Group Total" OnClick="lnkGroupTotal_Click" CssClass="btn" />
            <asp:LinkButton ID="lnkReportTotal" runat="server" Text="Report Total" OnClick="btnReportTotal_Click" CssClass="btn" />
            <asp:LinkButton ID="lnkRow" runat="server" Text="Row" OnClick="lnkRow_Click" CssClass="btn" />
            <div>
                <asp:Label ID="lblFontColor" runat="server" Text="Font colour #" /><asp:TextBox ID="txtFontColorM" runat="server" />
                <asp:Label ID="lblBackColor" runat="server" Text="Back colour #" /><asp:TextBox ID="txtBackColorM" runat="server" />
                <asp:Label ID="lblBold" runat="server" Text="Bold" /><asp:CheckBox ID="chkBoldM" runat="server" AutoPostBack="true" OnCheckedChanged="chkBoldM_CheckedChanged" />
                <asp:Label ID="lblItalic" runat="server" Text="Italic" /><asp:CheckBox ID="chkItalicM" runat="server" AutoPostBack="true" OnCheckedChanged="chkItalicM_CheckedChanged" />
            </div>
            <asp:GridView ID="gvReport" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowDataBound="gvReport_RowDataBound">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate><asp:CheckBox ID="chkSelectAllColumn" runat="server" AutoPostBack="true" OnCheckedChanged="chkSelectAllColumn_CheckedChanged" /></HeaderTemplate>
                        <ItemTemplate>
                            <asp:CheckBox ID="chkReportColumns" runat="server" />
                            <asp:Label ID="lblwrdID" runat="server" Text='<%# Eval("id") %>' Style="display:none" />
                            <asp:Label ID="lblgrdsettingID" runat="server" Text='<%# Eval("wgps_id") %>' Style="display:none" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="reportcaption" HeaderText="Caption" />
                    <asp:TemplateField HeaderText="Font colour"><ItemTemplate><asp:TextBox ID="txtFontColor" runat="server" Text='<%# Eval("fontcolor") %>' ReadOnly="true" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Back colour"><ItemTemplate><asp:TextBox ID="txtBackColor" runat="server" Text='<%# Eval("backcolor") %>' ReadOnly="true" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Bold"><ItemTemplate><asp:CheckBox ID="chkBold" runat="server" Enabled="false" Checked='<%# Convert.ToBoolean(Eval("bold")) %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Italic"><ItemTemplate><asp:CheckBox ID="chkItalic" runat="server" Enabled="false" Checked='<%# Convert.ToBoolean(Eval("italic")) %>' /></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:View>
        <asp:View ID="ColumnView" runat="server">
            <asp:LinkButton ID="lnkColumnAlign" runat="server" Text="Column order and visibility" OnClick="lnkColumnAlign_Click" CssClass="btn" />
            <asp:GridView ID="gvCustomColumn" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowDataBound="gvCustomColumn_RowDataBound">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate><asp:CheckBox ID="chkSelectAllCustomColumn" runat="server" AutoPostBack="true" OnCheckedChanged="chkSelectAllCustomColumn_CheckedChanged" /></HeaderTemplate>
                        <ItemTemplate>
                            <asp:CheckBox ID="chkCusColumns" runat="server" Checked='<%# Convert.ToBoolean(Eval("Visible")) %>' />
                            <asp:Label ID="lblwrdID" runat="server" Text='<%# Eval("wrd_id") %>' Style="display:none" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="ColumnName" HeaderText="Column" />
                    <asp:TemplateField HeaderText="Order">
                        <ItemTemplate>
                            <asp:Label ID="lblOrder" runat="server" Text='<%# Eval("ColumnOrder") %>' Style="display:none" />
                            <asp:DropDownList ID="ddlOrder" runat="server" />
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:View>
    </asp:MultiView>
    <div>
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
        <asp:Button ID="btnResetDefaultSetting" runat="server" Text="Reset Default" OnClick="btnResetDefaultSetting_Click" />
        <asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
    </div>
</asp:Content>
