<%@ Page Language="C#" AutoEventWireup="true" Inherits="unsaved" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Unsaved orders</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / Unsaved orders</h3>
    <asp:ImageButton ID="btnRefresh" runat="server" AlternateText="Refresh" OnClick="Refresh_Click" />
    <button id="Toggle" runat="server" type="button">Customer</button>
    <asp:Label ID="lblCustName" runat="server" />
    <asp:ImageButton ID="ImageButton3" runat="server" AlternateText="Change customer" OnClick="ImageButton3_Click" />
    <asp:Label ID="lblErrorMsg" runat="server" CssClass="error" />
    <div id="CustmerInfo" runat="server">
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
    <asp:Panel ID="Panel1" runat="server">
        <cw:MonoGridView ID="GridView1" runat="server" EmptyDataText="Unsaved Records not Found." AutoGenerateColumns="false" DataKeyNames="soh_seqno" CssClass="table" OnRowCommand="GridView1_RowCommand">
            <Columns>
                <asp:BoundField DataField="soh_seqno" HeaderText="Order" />
                <asp:BoundField DataField="soh_billdate" HeaderText="Date" />
                <asp:BoundField DataField="cmp_name" HeaderText="Company" />
                <asp:BoundField DataField="orderstatus" HeaderText="Status" />
                <asp:TemplateField><ItemTemplate><asp:LinkButton ID="lnkSelect" runat="server" CommandName="Select" Text="Reorder"
                    CommandArgument='<%# Eval("soh_seqno") + ";" + Eval("soh_tranyear") + ";" + Eval("soh_companyid") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </cw:MonoGridView>
    </asp:Panel>
    </form>
</body>
</html>
