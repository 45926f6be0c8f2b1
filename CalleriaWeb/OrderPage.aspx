<%@ Page Language="C#" AutoEventWireup="true" Inherits="OrderPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Order</title>
    <link href="Styles/site.css" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
    <h3><a href="Homepage.aspx">Home</a> / Order</h3>
    <div id="popup" class="popup" style="display:none"><asp:Label ID="lblError" runat="server" /> <a href="#" onclick="this.parentNode.style.display='none'; return false;">OK</a></div>
    <asp:Label ID="lblErrorMsg" runat="server" CssClass="error" />
    <div>
        Customer code <asp:TextBox ID="txtCustomerCode" runat="server" />
        Product <asp:TextBox ID="Product" runat="server" list="productList" onkeyup="findProducts(this.value)" autocomplete="off" />
        <datalist id="productList"></datalist>
        Code <asp:TextBox ID="txtProductCode" runat="server" />
        Quantity <asp:TextBox ID="txtQuantity" runat="server" />
        <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
    </div>
    <asp:GridView ID="gvProducts" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowDeleting="gvProducts_RowDeleting">
        <Columns>
            <asp:BoundField DataField="Row_Number" HeaderText="No" />
            <asp:TemplateField HeaderText="Product">
                <ItemTemplate><asp:Label ID="lblProductCode" runat="server" Text='<%# Eval("Product_Code") %>' /> <asp:Label ID="lblProductName" runat="server" Text='<%# Eval("Product_Name") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Qty">
                <ItemTemplate><asp:TextBox ID="txtQuantity" runat="server" Text='<%# Eval("Quantity") %>' AutoPostBack="true" OnTextChanged="txtQuantity_TextChanged" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Free">
                <ItemTemplate><asp:Label ID="lblFree" runat="server" Text='<%# Eval("Free") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Offer" HeaderText="Offer" />
            <asp:BoundField DataField="Price" HeaderText="Price" />
            <asp:BoundField DataField="MRP" HeaderText="MRP" />
            <asp:BoundField DataField="Tax" HeaderText="Tax %" />
            <asp:BoundField DataField="Total" HeaderText="Total" />
            <asp:BoundField DataField="Stock" HeaderText="Stock" />
            <asp:TemplateField><ItemTemplate><asp:LinkButton ID="lnkDelete" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <div>
        Items <asp:Label ID="IblTotalItem" runat="server" Text="0" /> Quantity <asp:Label ID="IblTotalQty" runat="server" Text="0" />
        Order value <asp:Label ID="lblOrderValue" runat="server" Text="0.00" />
        <asp:Label ID="lblstockorder1" runat="server" Text="Stock order value" /> <asp:Label ID="lblstockorder" runat="server" Text="0" />
        <asp:Button ID="btnPlaceOrder" runat="server" Text="Place Order" OnClick="btnPlaceOrder_Click" Visible="false" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete Order" OnClick="DeleteRecord" Visible="false" />
    </div>
    <script type="text/javascript">
        function ShowPopup() { document.getElementById('popup').style.display = 'block'; }
        function findProducts(text) {
            if (text.length < 2 || !window.PageMethods) return;
            PageMethods.GetAutoCompleteData(text, function (names) {
                var list = document.getElementById('productList');
                list.innerHTML = '';
                for (var i = 0; i < names.length; i++) { var o = document.createElement('option'); o.value = names[i]; list.appendChild(o); }
            });
        }
        (function () {
            var box = document.getElementById('<%= txtCustomerCode.ClientID %>');
            var code = /[?&]CustomerCode=([^&]*)/.exec(location.search);
            if (!box.value) box.value = code ? decodeURIComponent(code[1]) : '<%= Convert.ToString(Session["uType"]) == "C" ? Convert.ToString(Session["UserID"]) : "" %>';
        })();
    </script>
    </form>
</body>
</html>
