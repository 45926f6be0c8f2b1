<%@ Page Language="C#" MasterPageFile="~/dashboard.Master" AutoEventWireup="true" Inherits="dashboard" %>
<%@ Register Src="~/UserControl/UniquePageIdControl.ascx" TagPrefix="uc" TagName="UniquePageIdControl" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:UniquePageIdControl ID="UniquePageIdControl" runat="server" />
    <div id="divDashboardMenuButtons" runat="server" class="dashboardbuttons"></div>
    <asp:Label ID="lblError" runat="server" CssClass="error" />
    <div id="gridpanel" runat="server" class="gridpanel">
        <cw:MonoGridView ID="gvReportDetail" runat="server" AutoGenerateColumns="false"
            OnRowCommand="gvReportDetail_RowCommand" OnRowCreated="gvReportDetail_RowCreated" />
    </div>
</asp:Content>
