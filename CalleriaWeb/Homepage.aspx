<%@ Page Language="C#" AutoEventWireup="true" Inherits="Homepage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Web Orders</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <div class="counters">
        <a href="Today.aspx">Today <asp:Label ID="lbltoday" runat="server" /></a>
        <a href="Yesterday.aspx">Yesterday <asp:Label ID="lblyesterday" runat="server" /></a>
        <a href="ThisWeek.aspx">This week <asp:Label ID="lblThisWeekcount" runat="server" /></a>
        <a href="FromTo.aspx">From - To <asp:Label ID="lblFrmTocount" runat="server" /></a>
        <a href="InvoiceBill.aspx">Invoices <asp:Label ID="lblInvoice" runat="server" /></a>
        <a href="Outstand.aspx">Outstanding <asp:Label ID="lbloutstand" runat="server" /></a>
        <a href="unsaved.aspx">Unsaved <asp:Label ID="lblunsaved" runat="server" /></a>
        <a href="OrderPage.aspx">New order</a>
    </div>
    </form>
</body>
</html>
