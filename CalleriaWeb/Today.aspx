<%@ Page Language="C#" AutoEventWireup="true" Inherits="Today" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Today's orders</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / <asp:Label ID="Label2" runat="server" Text="Today's orders" /></h3>
    <asp:Label ID="lblError" runat="server" CssClass="error" /><asp:Label ID="lblPassErr" runat="server" CssClass="error" />
    <asp:ImageButton ID="btnRefresh" runat="server" AlternateText="Refresh" OnClick="Refresh_Click" />
    <button id="Toggle" runat="server" type="button">Customer</button>
    <asp:Label ID="lblCustName" runat="server" /><asp:Label ID="lblCustNamelbl" runat="server" />
    <asp:ImageButton ID="ImageButton3" runat="server" AlternateText="Change customer" OnClick="ImageButton3_Click" />
    <asp:Label ID="lblErrorMsg" runat="server" CssClass="error" />
    <div id="CustForm" runat="server">
        Customer <asp:TextBox ID="CustomerName" runat="server" /> code <asp:TextBox ID="txtCustomerCode" runat="server" />
        <asp:Button ID="btnViewData" runat="server" Text="View" OnClick="btnViewData_Click" />
    </div>
    <div id="Formtxt" runat="server"><asp:TextBox ID="SetCustomerName" runat="server" ReadOnly="true" /></div>
    <div id="Formctrl" runat="server" class="custinfo">
        Address <asp:Label ID="IblAddress" runat="server" /> Phone <asp:Label ID="IblPhone" runat="server" />
        Credit limit <asp:Label ID="IblCreditLimit" runat="server" /> Credit days <asp:Label ID="IblCrDays" runat="server" />
        Due days <asp:Label ID="IblDays" runat="server" /> Outstanding <asp:Label ID="IblBalance" runat="server" />
        Bills <asp:Label ID="IblBalanceAmt" runat="server" /> Rep <asp:Label ID="IblSalesMan" runat="server" />
        Qty <asp:Label ID="IblTotalQty" runat="server" />
    </div>
    <asp:UpdatePanel ID="UpdatePanel" runat="server"><ContentTemplate>
    <div class="search">
        <asp:DropDownList ID="DropDownList" runat="server">
            <asp:ListItem Value="Please select...">Please select...</asp:ListItem>
            <asp:ListItem Value="soh_billno">Order No</asp:ListItem>
            <asp:ListItem Value="cmp_name">Company</asp:ListItem>
            <asp:ListItem Value="orderstatus">Status</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="searchText" runat="server" />
        <asp:ImageButton ID="SearchButton" runat="server" AlternateText="Search" OnClick="SearchButton_Click" />
        <asp:Button ID="ButtonClear" runat="server" Text="Clear" OnClick="ButtonClear_Click" />
    </div>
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
    <asp:Panel ID="Panel2" runat="server">
        <asp:Label ID="lblBillno" runat="server" /> <asp:Label ID="lblCompValue" runat="server" /> <asp:Label ID="lblAmtValue" runat="server" /> <asp:Label ID="lbCmpe" runat="server" />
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
    </asp:Panel>
    </ContentTemplate></asp:UpdatePanel>
    </form>
</body>
</html>
