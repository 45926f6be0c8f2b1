<%@ Page Language="C#" AutoEventWireup="true" Inherits="Outstand" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Outstanding bills</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / <asp:Label ID="Label2" runat="server" Text="Outstanding bills" /></h3>
    <asp:Label ID="lblError" runat="server" CssClass="error" /><asp:Label ID="lblPassErr" runat="server" CssClass="error" />
    <asp:ImageButton ID="btnRefresh" runat="server" AlternateText="Refresh" OnClick="Refresh_Click" />
    <button id="Toggle" runat="server" type="button">Customer</button>
    <asp:Label ID="lblCustName" runat="server" /><asp:Label ID="lblCustNameIbl" runat="server" />
    <asp:ImageButton ID="ImageButton3" runat="server" AlternateText="Change customer" OnClick="ImageButton3_Click" />
    <asp:Label ID="lblErrorMsg" runat="server" CssClass="error" />
    <div id="CustmerInfo" runat="server">
        Customer code <asp:TextBox ID="txtCustomerCode" runat="server" />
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
            <asp:ListItem Value="osd_billno">Bill No</asp:ListItem>
            <asp:ListItem Value="cmp_name">Company</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="searchText" runat="server" />
        <asp:ImageButton ID="SearchButton" runat="server" AlternateText="Search" OnClick="SearchButton_Click" />
        <asp:Button ID="ButtonClear" runat="server" Text="Clear" OnClick="ButtonClear_Click" />
    </div>
    <asp:Panel ID="Panel1" runat="server">
        <asp:GridView ID="GridView1" runat="server" EmptyDataText="Records not found" AutoGenerateColumns="false" DataKeyNames="osd_seqno" CssClass="table"
            OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit" OnPreRender="GridView1_PreRender">
            <Columns>
                <asp:BoundField DataField="sno" HeaderText="No" ReadOnly="true" />
                <asp:TemplateField HeaderText="Bill No">
                    <ItemTemplate><asp:Label ID="lbl_Num" runat="server" Text='<%# Eval("osd_billno") %>' /></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txt_billno" runat="server" Text='<%# Eval("osd_billno") %>' /></EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Date">
                    <ItemTemplate><%# Eval("osd_billdate") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txt_billdate" runat="server" Text='<%# Eval("osd_billdate") %>' /></EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Balance">
                    <ItemTemplate><%# Eval("osd_balance") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txt_status" runat="server" Text='<%# Eval("osd_balance") %>' /></EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Amount">
                    <ItemTemplate><%# Eval("osd_billamount") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txt_amount" runat="server" Text='<%# Eval("osd_billamount") %>' /></EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="cmp_name" HeaderText="Company" ReadOnly="true" />
                <asp:TemplateField>
                    <ItemTemplate><asp:Button ID="btn_Edit" runat="server" CommandName="Edit" Text="Edit" /></ItemTemplate>
                    <EditItemTemplate><asp:Button ID="btn_Cancel" runat="server" CommandName="Cancel" Text="Cancel" /></EditItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        Total <asp:Label ID="IblTotalAmt" runat="server" />
    </asp:Panel>
    </ContentTemplate></asp:UpdatePanel>
    </form>
</body>
</html>
