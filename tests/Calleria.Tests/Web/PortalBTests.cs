using System.Collections.Generic;
using Calleria.Tests.Support;
using Xunit;

namespace Calleria.Tests.Web
{
    // Portal B, the web orders, through the served site as customer 9701.
    public class PortalBTests
    {
        /// <summary>
        /// Gets the login page first so there is a form to post back; btnLogin is then posted with
        /// the given field values.
        /// </summary>
        static WebForm SignIn(Dictionary<string, string> form)
        {
            var web = new WebForm(WebSite.Root);
            web.Get("WebOrderLogin.aspx");
            web.Post("btnLogin", changes: form);
            return web;
        }

        static WebForm Customer()
        {
            // The helper returns only after posting the credentials, so callers see whatever page
            // the login post led to.
            return SignIn(new Dictionary<string, string> { { "txtUser", "9701" }, { "txtPassword", "c701" } });
        }

        static WebForm Open(string page)
        {
            var web = Customer();
            web.Get(page);
            return web;
        }

        /// <summary>
        /// In ASP.NET GridView naming, ctl01 is the header row, so ctl02 is the first data row.
        /// </summary>
        static void SelectFirstRow(WebForm web) { web.Post(target: web.LinkTarget("GridView1$ctl02$lnkSelect")); }

        [Fact] // The customer signs in and Homepage counts their orders
        public void CustomerLandsOnHomepageWithCounts()
        {
            var web = Customer();
            Assert.EndsWith("Homepage.aspx", web.Url);
            // The counts are one order yesterday and one unsaved; outstanding is matched only as a
            // prefix, so 500 or 500.00 both pass.
            Assert.Contains("id=\"lblyesterday\">1<", web.Html);
            Assert.Contains("id=\"lblunsaved\">1<", web.Html);
            Assert.Contains("id=\"lbloutstand\">500", web.Html);

            // A wrong password keeps the login page and shows the message there.
            var refused = SignIn(new Dictionary<string, string> { { "txtUser", "9701" }, { "txtPassword", "x" } });
            Assert.Contains(">Invalid password<", refused.Html);
        }

        [Fact] // Today lists, shows an order's lines, searches, and says when nothing is found
        public void TodayListsShowsDetailsAndSearches()
        {
            var web = Open("Today.aspx");
            Assert.Contains(">11</span>", web.Html);
            // Bill 12 belongs to yesterday and must not appear in today's list.
            Assert.DoesNotContain(">12</span>", web.Html);
            SelectFirstRow(web);
            Assert.Contains("id=\"lblCustName\">Medico Stores<", web.Html);
            Assert.Contains("<b>BillNo:</b> 11", web.Html);
            Assert.Contains("<td>Cough Syrup</td>", web.Html);
            // An image button posts its name with .x and .y coordinates, so both are sent to fire
            // SearchButton.
            web.Post(changes: new Dictionary<string, string> { { "searchText", "no such order" }, { "SearchButton.x", "1" }, { "SearchButton.y", "1" } });
            Assert.Contains("Records not Found.", web.Html);
        }

        [Fact]
        public void YesterdayListsYesterdaysOrder()
        {
            var web = Open("Yesterday.aspx");
            Assert.Contains(">12</span>", web.Html);
            SelectFirstRow(web);
            Assert.Contains("id=\"lblCustName\">Medico Stores<", web.Html);
            Assert.Contains("<td>Cough Syrup</td>", web.Html);
        }

        [Fact]
        public void ThisWeekListsTodaysOrder()
        {
            var web = Open("ThisWeek.aspx");
            Assert.Contains(">11</span>", web.Html);
        }

        [Fact] // From-to range (today by default), an order's lines exported as Excel and as CSV
        public void FromToExportsExcelAndCsv()
        {
            var web = Open("FromTo.aspx");
            SelectFirstRow(web);
            string page = web.Html;
            web.Post("btn_EXCEL");
            Assert.Contains("<td>Paracetamol 500</td>", web.Html);
            // Puts back the details page, so the CSV post comes from it and not from the Excel
            // response.
            web.Html = page;
            web.Post("btn_CSV");
            Assert.Contains("No,Code,Product,Qty,", web.Html);
        }

        [Fact] // An invoice's lines from its XML, exported as Excel and as CSV
        public void InvoiceBillShowsXmlLinesAndExports()
        {
            var web = Open("InvoiceBill.aspx");
            SelectFirstRow(web);
            Assert.Contains("<b>Bill No:</b> 501", web.Html);
            // The bill date is expected as today's date in dd/MM/yyyy form.
            Assert.Contains("<b>Date:</b> " + System.DateTime.Today.ToString("dd/MM/yyyy"), web.Html);
            string page = web.Html;
            web.Post("btn_EXCEL");
            Assert.Contains("<th scope=\"col\">Product</th>", web.Html);
            web.Html = page;
            web.Post("btn_CSV");
            // StartsWith checks that the CSV response carries nothing before its header line.
            Assert.StartsWith("Billno,Billdate,Product,Qty", web.Html);
        }

        [Fact]
        public void OutstandListsBillsWithTotal()
        {
            var web = Open("Outstand.aspx");
            Assert.Contains(">402</span>", web.Html);
            // IblTotalAmt is the control's id as the page spells it.
            Assert.Contains("id=\"IblTotalAmt\">500.00<", web.Html);

            // A rep viewing another customer meanwhile leaves this customer's search on their own bills.
            var rep = SignIn(new Dictionary<string, string> { { "rblUserType", "R" }, { "txtUser", "asha" }, { "txtPassword", "pw5" } });
            rep.Get("Outstand.aspx");
            // The rep views customer code 1 in their own session, between the customer's page load
            // and search.
            rep.Post("btnViewData", changes: new Dictionary<string, string> { { "txtCustomerCode", "1" } });
            web.Post(changes: new Dictionary<string, string> { { "searchText", "402" }, { "SearchButton.x", "1" }, { "SearchButton.y", "1" } });
            Assert.Contains(">402</span>", web.Html);
        }

        [Fact] // An unsaved order reordered opens OrderPage with its lines in the cart
        public void UnsavedReorderOpensOrderPageWithCart()
        {
            var web = Open("unsaved.aspx");
            SelectFirstRow(web);
            Assert.EndsWith("OrderPage.aspx", web.Url);
            Assert.Contains("Paracetamol 500", web.Html);
            // The total quantity of the reordered cart is expected to be 2.
            Assert.Contains("id=\"IblTotalQty\">2<", web.Html);
        }

        [Fact] // Add two products, change a quantity, delete a line, place the order (transaction 13)
        public void OrderPageAddsChangesDeletesAndPlaces()
        {
            var web = Open("OrderPage.aspx");
            // An empty product name gives the validation message and adds no line.
            web.Post("btnAdd", changes: new Dictionary<string, string> { { "txtCustomerCode", "9701" }, { "Product", "" }, { "txtQuantity", "3" } });
            Assert.Contains("Please select the product name.", web.Html);
            foreach (var line in new[] { new[] { "Paracetamol 500", "98801", "3" }, new[] { "Cough Syrup", "98802", "2" } })
                web.Post("btnAdd", changes: new Dictionary<string, string> { { "txtCustomerCode", "9701" }, { "Product", line[0] }, { "txtProductCode", line[1] }, { "txtQuantity", line[2] } });
            // Posts back with the first cart row's quantity box as the event target and its value
            // changed from 3 to 5.
            web.Post(target: web.Name("gvProducts$ctl02$txtQuantity"), changes: new Dictionary<string, string> { { web.Name("gvProducts$ctl02$txtQuantity"), "5" } });
            // Deletes the second cart row, the Cough Syrup line.
            web.Post(target: web.LinkTarget("gvProducts$ctl03$lnkDelete"));
            // Only Paracetamol 500 remains, with quantity 5, so an order value of 52.50 means
            // 10.50 each.
            Assert.Contains("id=\"lblOrderValue\">52.50<", web.Html);
            web.Post("btnPlaceOrder", changes: new Dictionary<string, string> { { "txtCustomerCode", "9701" } });
            Assert.Contains("Order Placed successfully..", web.Html);
            // Header and detail are joined on the sequence number to find this customer's W order
            // line for product 98801.
            var lines = SqlStandIn.Query("select sod_qty from salesorder_detail d inner join salesorder_header h on h.soh_seqno=d.sod_seqno where h.soh_customercode=9701 and h.soh_drname='W' and d.sod_product_code=98801");
            // The quantity column reads back as a decimal, so 5m checks that the edited quantity,
            // not the 3 first added, was saved.
            Assert.Equal(5m, lines.Rows[0][0]);
        }

        [Fact] // The product box's autocomplete (page method) lists matching product names
        public void OrderPageAutocompleteListsProducts()
        {
            // Calls the page method directly with a JSON POST, outside WebForm; the lowercase
            // "cough" is still expected to match "Cough Syrup".
            var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(WebSite.Root + "OrderPage.aspx/GetAutoCompleteData");
            req.Method = "POST";
            req.ContentType = "application/json; charset=utf-8";
            byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"products\":\"cough\"}");
            using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            using (var r = new System.IO.StreamReader(req.GetResponse().GetResponseStream()))
                Assert.Contains("\"Cough Syrup\"", r.ReadToEnd());
        }
    }
}
