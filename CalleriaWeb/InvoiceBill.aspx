<%@ Page Language="C#" AutoEventWireup="true" Inherits="InvoiceBill" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Invoices</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server" />
    <h3><a href="Homepage.aspx">Home</a> / Invoices</h3>
    <div class="dates">
        From <asp:TextBox ID="txtFrom" runat="server" /><asp:ImageButton ID="imgPopup1" runat="server" AlternateText="..." OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender1" runat="server" TargetControlID="txtFrom" PopupButtonID="imgPopup1" Format="dd/MM/yyyy" />
        To <asp:TextBox ID="txtTo" runat="server" /><asp:ImageButton ID="imgPopup2" runat="server" AlternateText="..." OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender2" runat="server" TargetControlID="txtTo" PopupButtonID="imgPopup2" Format="dd/MM/yyyy" />
        <asp:Button ID="btnCompare" runat="server" Text="Show" OnClick="btnSearch_Click" />
        <asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="Refresh_Click" />
    </div>
    <div class="search">
        <asp:DropDownList ID="DropDownList" runat="server">
            <asp:ListItem Value="Please select...">Please select...</asp:ListItem>
            <asp:ListItem Value="sid_billno">Bill No</asp:ListItem>
            <asp:ListItem Value="cmp_name">Company</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="searchText" runat="server" />
        <asp:Button ID="SearchButton" runat="server" Text="Search" OnClick="SearchButton_Click" />
        <asp:Button ID="ButtonClear" runat="server" Text="Clear" OnClick="ButtonClear_Click" />
    </div>
    <asp:Panel ID="Panel1" runat="server">
        <cw:MonoGridView ID="GridView1" runat="server" EmptyDataText="Records not Found." AutoGenerateColumns="false" DataKeyNames="sid_seqno" CssClass="table"
            OnRowCommand="GridView1_RowCommand" OnRowDataBound="GridView1_RowDataBound" OnSelectedIndexChanged="OnSelectedIndexChanged">
            <Columns>
                <asp:TemplateField HeaderText="Bill No"><ItemTemplate><asp:Label ID="lblId" runat="server" Text='<%# Eval("sid_billno") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Date"><ItemTemplate><asp:Label ID="lblbilldate" runat="server" Text='<%# Eval("sid_billdate") %>' /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="sid_ordertype" HeaderText="Type" />
                <asp:TemplateField HeaderText="Company"><ItemTemplate><asp:Label ID="lblCompId" runat="server" Text='<%# Eval("cmp_name") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Amount"><ItemTemplate><asp:Label ID="lblbillamount" runat="server" Text='<%# Eval("sid_billamount") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate><asp:LinkButton ID="lnkSelect" runat="server" CommandName="Select" Text="Details" CommandArgument='<%# Eval("sid_xml") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </cw:MonoGridView>
    </asp:Panel>
    <asp:Panel ID="Panel2" runat="server">
        <asp:Label ID="lblValues" runat="server" /> <asp:Label ID="lblCompValue" runat="server" /> <asp:Label ID="lblDate" runat="server" /> <asp:Label ID="lblAmount" runat="server" />
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="true" CssClass="table" />
        <asp:Button ID="btn_EXCEL" runat="server" Text="Excel" OnClick="btn_Select_Excel_Click" />
        <asp:Button ID="btn_CSV" runat="server" Text="CSV" OnClick="btn_Select_CSV_Click" />
    </asp:Panel>
    </form>
</body>
</html>
