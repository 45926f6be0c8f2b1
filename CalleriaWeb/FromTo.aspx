<%@ Page Language="C#" AutoEventWireup="true" Inherits="FromTo" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Orders from - to</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / <asp:Label ID="Label2" runat="server" Text="Orders from - to" /></h3>
    <div class="dates">
        From <asp:TextBox ID="txtFrom" runat="server" /><asp:ImageButton ID="imgPopup1" runat="server" AlternateText="..." OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender1" runat="server" TargetControlID="txtFrom" PopupButtonID="imgPopup1" Format="dd/MM/yyyy" />
        <asp:Label ID="Label1" runat="server" Text="To" /> <asp:TextBox ID="txtTo" runat="server" /><asp:ImageButton ID="imgPopup2" runat="server" AlternateText="..." OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender2" runat="server" TargetControlID="txtTo" PopupButtonID="imgPopup2" Format="dd/MM/yyyy" />
        <asp:Button ID="btnCompare" runat="server" Text="Show" OnClick="btnSearch_Click" />
        <asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="Refresh_Click" />
    </div>
    <div class="search">
        <asp:DropDownList ID="DropDownList" runat="server">
            <asp:ListItem Value="Please select...">Please select...</asp:ListItem>
            <asp:ListItem Value="soh_billno">Order No</asp:ListItem>
            <asp:ListItem Value="cmp_name">Company</asp:ListItem>
            <asp:ListItem Value="orderstatus">Status</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="searchText" runat="server" />
        <asp:Button ID="SearchButton" runat="server" Text="Search" OnClick="SearchButton_Click" />
        <asp:Button ID="ButtonClear" runat="server" Text="Clear" OnClick="ButtonClear_Click" />
    </div>
    <asp:UpdatePanel ID="UpdatePanel" runat="server"><ContentTemplate>
    <asp:Panel ID="Panel3" runat="server">
    <asp:Panel ID="Panel1" runat="server">
        <cw:MonoGridView ID="GridView1" runat="server" EmptyDataText="Records not Found." AutoGenerateColumns="false" DataKeyNames="soh_seqno" CssClass="table"
            OnRowCommand="GridView1_RowCommand" OnRowDataBound="GridView1_RowDataBound" OnSelectedIndexChanged="OnSelectedIndexChanged">
            <Columns>
                <asp:TemplateField HeaderText="Order No"><ItemTemplate><asp:Label ID="lbl_b_Billno" runat="server" Text='<%# Eval("soh_billno") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Date"><ItemTemplate><asp:Label ID="lbl_billdate" runat="server" Text='<%# Eval("soh_billdate") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Amount"><ItemTemplate><asp:Label ID="lbl_amount" runat="server" Text='<%# Eval("amount") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Company"><ItemTemplate><asp:Label ID="lbl_cmp_name" runat="server" Text='<%# Eval("cmp_name") %>' /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="orderstatus" HeaderText="Status" />
                <asp:TemplateField><ItemTemplate><asp:LinkButton ID="lnkSelect" runat="server" CommandName="Select" Text="Details"
                    CommandArgument='<%# Eval("soh_seqno") + ";" + Eval("soh_tranyear") + ";" + Eval("soh_companyid") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </cw:MonoGridView>
    </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="Panel2" runat="server">
        <asp:Label ID="lblBillno" runat="server" /> <asp:Label ID="lblDate" runat="server" /> <asp:Label ID="lblAmtValue" runat="server" /> <asp:Label ID="lbCmp" runat="server" />
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" CssClass="table">
            <Columns>
                <asp:BoundField DataField="Row_Number" HeaderText="No" />
                <asp:BoundField DataField="Product_Code" HeaderText="Code" />
                <asp:BoundField DataField="Product_Name" HeaderText="Product" />
                <asp:BoundField DataField="Quantity" HeaderText="Qty" />
                <asp:BoundField DataField="Free" HeaderText="Free" />
                <asp:BoundField DataField="Price" HeaderText="Price" />
                <asp:BoundField DataField="MRP" HeaderText="MRP" />
                <asp:BoundField DataField="total" HeaderText="Total" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="btn_Reorder" runat="server" Text="Reorder" OnClick="btn_Select_Reorder_Click" />
        <asp:Button ID="btn_EXCEL" runat="server" Text="Excel" OnClick="btn_Select_Excel_Click" />
        <asp:Button ID="btn_CSV" runat="server" Text="CSV" OnClick="btn_Select_CSV_Click" />
    </asp:Panel>
    </ContentTemplate>
    <Triggers><asp:PostBackTrigger ControlID="btn_EXCEL" /><asp:PostBackTrigger ControlID="btn_CSV" /></Triggers>
    </asp:UpdatePanel>
    </form>
</body>
</html>
