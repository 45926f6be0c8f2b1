<%@ Page Language="C#" AutoEventWireup="true" Inherits="Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><%= getCatpion(1) %></title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <div class="login">
        <h3><%= getCatpion(1) %></h3>
        <div id="loginby" runat="server">Login by</div>
        <asp:DropDownList ID="ddlloginby" runat="server" />
        <asp:Label ID="lblUser" runat="server" Text="User" CssClass="lblUserCss1" />
        <asp:TextBox ID="txtUserID" runat="server" />
        <asp:Label ID="lblPwd" runat="server" Text="Password" />
        <asp:TextBox ID="txtPwd" runat="server" TextMode="Password" />
        <asp:CheckBox ID="chkLogin" runat="server" AutoPostBack="true" Text="Calleria CRM login" OnCheckedChanged="chkLogin_CheckedChanged" />
        <asp:Label ID="lblError" runat="server" CssClass="error" />
        <asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
    </div>
    </form>
</body>
</html>
