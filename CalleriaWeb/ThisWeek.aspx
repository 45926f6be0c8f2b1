<%@ Page Language="C#" AutoEventWireup="true" Inherits="ThisWeek" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>This week's orders</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / This week's orders</h3>
    <asp:ImageButton ID="btnRefresh" runat="server" AlternateText="Refresh" OnClick="Refresh_Click" />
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
    </form>
</body>
</html>
