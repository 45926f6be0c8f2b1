<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebOrderLogin" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Web Orders</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <div class="login">
        <h3>Web Orders</h3>
        <asp:RadioButtonList ID="rblUserType" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="C" Selected="True">Customer</asp:ListItem>
            <asp:ListItem Value="R">Rep</asp:ListItem>
        </asp:RadioButtonList>
        <asp:Label ID="lblUser" runat="server" Text="Customer code / user" />
        <asp:TextBox ID="txtUser" runat="server" />
        <asp:Label ID="lblPassword" runat="server" Text="Password" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:Label ID="lblError" runat="server" CssClass="error" />
        <asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" />
    </div>
    </form>
</body>
</html>
