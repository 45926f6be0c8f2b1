<%@ Page Language="C#" MasterPageFile="~/dashboard.Master" AutoEventWireup="true" Inherits="MenuSettings" %>
<%@ Register Src="~/UserControl/UniquePageIdControl.ascx" TagPrefix="uc" TagName="UniquePageIdControl" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:UniquePageIdControl ID="UniquePageIdControl" runat="server" />
    <h3>Menu Settings</h3>
    <asp:DropDownList ID="ddlUserType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUserType_SelectedIndexChanged" />
    <table>
        <tr>
            <td style="vertical-align:top">
                <div id="systemsearch" runat="server"><input type="text" placeholder="Search user" onkeyup="filterRows(this, '<%= gvUserInfo.ClientID %>')" /></div>
                <div id="tblHeaderUser" runat="server">
                    <asp:CheckBox ID="chkSelectAllUser" runat="server" AutoPostBack="true" Text="All users" OnCheckedChanged="chkSelectAllUser_CheckedChanged" />
                </div>
                <asp:GridView ID="gvUserInfo" runat="server" AutoGenerateColumns="false" CssClass="table">
                    <Columns>
                        <asp:TemplateField HeaderText="User">
                            <ItemTemplate>
                                <asp:CheckBox ID="chkRowUser" runat="server" />
                                <asp:Label ID="lblRepID" runat="server" Text='<%# Eval("rep_code") %>' />
                                <%# Eval("rep_name") %>
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:LinkButton ID="lnkDelete" runat="server" Text="Delete" CommandArgument='<%# Eval("rep_code") %>' OnClick="lnkDelete_Click" />
                                <asp:LinkButton ID="lnkMenu" runat="server" Text="Menu" CommandArgument='<%# Eval("rep_code") %>' OnClick="lnkMenu_Click" />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </td>
            <td style="vertical-align:top">
                <div id="searchmenu" runat="server"><input type="text" placeholder="Search menu" onkeyup="filterRows(this, '<%= gvMenuList.ClientID %>')" /></div>
                <div id="tblMenuHeaderDiv" runat="server">
                    <asp:CheckBox ID="chkSelectAllMenu" runat="server" AutoPostBack="true" Text="All menus" OnCheckedChanged="chkSelectAllMenu_CheckedChanged" />
                </div>
                <asp:GridView ID="gvMenuList" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowDataBound="gvMenuList_RowDataBound">
                    <Columns>
                        <asp:TemplateField HeaderText="Menu">
                            <ItemTemplate>
                                <asp:CheckBox ID="chkRowMenu" runat="server" AutoPostBack="true" OnCheckedChanged="chkRowMenu_CheckedChanged" />
                                <asp:Label ID="lblMenuID" runat="server" Text='<%# Eval("wrm_id") %>' Style="display:none" />
                                <asp:Label ID="wrm_parent_id" runat="server" Text='<%# Eval("wrm_parent_id") %>' Style="display:none" />
                                <%# Eval("wrm_name") %>
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:GridView ID="gvMenuPopup" runat="server" AutoGenerateColumns="false" CssClass="table" Visible="false" OnRowDataBound="gvMenuPopup_RowDataBound">
                    <Columns>
                        <asp:TemplateField HeaderText="Menu">
                            <ItemTemplate>
                                <asp:CheckBox ID="chkRowMenu1" runat="server" AutoPostBack="true" OnCheckedChanged="chkRowMenuPopup_CheckedChanged" />
                                <asp:Label ID="lblMenuID1" runat="server" Text='<%# Eval("wrm_id") %>' Style="display:none" />
                                <asp:Label ID="wrm_parent_id" runat="server" Text='<%# Eval("wrm_parent_id") %>' Style="display:none" />
                                <asp:Label ID="lblUserMenuID" runat="server" Text='<%# Eval("wrum_menu_id") %>' Style="display:none" />
                                <%# Eval("wrm_name") %>
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </td>
        </tr>
    </table>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
    <asp:Button ID="btnShow" runat="server" Text="Show all" OnClick="btnShow_Click" />
</asp:Content>
