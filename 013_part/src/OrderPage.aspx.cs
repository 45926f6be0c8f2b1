/*
 * Runs an order-entry page whose current order lines live in a session DataTable under
 * "CurrentTable", bound to gvProducts and mirrored into a cookie as JSON holding only product code
 * and quantity. On the first GET, lines come from WebGlobalVariables.reOrderJsonData when it is
 * set, otherwise from the cookie. They are re-priced from QryGetWebProduct and replayed one at a
 * time through AddRowWithData, using the same input controls a user fills. Adding a line, editing
 * a grid quantity and deleting a row each update the session table, recompute the total labels,
 * toggle the place-order and delete buttons, and call cookiessave. Placing the order turns the
 * rows into OrderContract objects, groups them by product company id and saves one sales-order
 * transaction per group. It then clears the cookie and redirects with success=TRUE;
 * GetAutoCompleteData serves product-name suggestions to client script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using AjaxControlToolkit;
using System.Runtime;
using System.Reflection;
using GarreDor.Common;
using System.Web.Services;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

    public partial class OrderPage : System.Web.UI.Page
    {
        /// <summary>
        /// The data context serves the configuration lookups (stock display flag, maximum order
        /// lines) and the per-product base unit and tax code lookups when an order is placed.
        /// </summary>
        dbDataContext db = new dbDataContext();
        /// <summary>
        /// Shared connection for the customer queries; GetCustomerData opens and closes it itself,
        /// while the SqlDataAdapter calls open a closed connection and close it again on their own.
        /// </summary>
        SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());
        /// <summary>
        /// Per-request cookie object that cookiessave fills with the JSON lines and
        /// btnPlaceOrder_Click empties; Page_Load reads the incoming cookie through a local
        /// variable of the same name instead.
        /// </summary>
        HttpCookie myCookie = new HttpCookie("DORREZOOrderData");
        /// <summary>
        /// Filled from the WOmaxorderline configuration value by checkMaximumItemAllowed; a value
        /// of 0 disables the line limit.
        /// </summary>
        private int maxItemAllowed;

        /// <summary>
        /// Json.NET builds the columns from the property names in the JSON array, so
        /// [{"C":"101","Q":"3"}] becomes a table with columns C and Q and one row.
        /// </summary>
        private DataTable jsonToDataTable(string jsonString)
        {
            return (DataTable)JsonConvert.DeserializeObject(jsonString, (typeof(DataTable)));

        }

        protected void Page_Load(object sender, EventArgs e)
        { 
            // Rebuilding only on the first GET matters because AddRowWithData adds to whatever is
            // in the session; replaying the cookie on a postback would add its quantities to the
            // existing rows a second time.
            if (!Page.IsPostBack)
            {
                try
                {
                    string jsonCookieData = "";
                    var myCookie = new HttpCookie("DORREZOOrderData");
                    myCookie = Request.Cookies["DORREZOOrderData"];
                    // Each empty form of the cookie leaves jsonCookieData as "", including a value
                    // that is the literal text null, so the page falls through to an empty grid.
                    if (myCookie != null && myCookie.Value != "" && !string.IsNullOrEmpty(myCookie.Value) && myCookie.Value != "null")
                    {
                        jsonCookieData = myCookie.Value;
                    }

                    // A non-empty reorder payload wins over the cookie, and the reset below
                    // consumes it, so it is replayed on one page load only.
                    if (!WebGlobalVariables.reOrderJsonData.Equals(""))
                    {
                        jsonCookieData = WebGlobalVariables.reOrderJsonData;
                    }
                     
                    WebGlobalVariables.reOrderJsonData = "";

                    if (!jsonCookieData.Equals(""))
                    {
                        try
                        {
                            DateTime d2 = DateTime.Now;                             
                            // SetInitialRow is called for its side effect: it puts an empty table
                            // into the session and binds the empty grid, so the replay through
                            // AddRowWithData starts from zero rows; its return value is then
                            // replaced by the parsed JSON.
                            DataTable initialDataSource = SetInitialRow();
                            initialDataSource = jsonToDataTable(jsonCookieData);

                            // An empty JSON array, such as the "[]" that cookiessave writes after
                            // all rows were deleted, just resets to the empty table.
                            if (initialDataSource.Rows.Count == 0 && initialDataSource != null)
                            {
                                initialDataSource = SetInitialRow();
                            }
                            else
                            {
                                String products = "";

                                DataTable dtProduct = initialDataSource;
                                // Two JSON shapes are accepted: the cookie shape with C and Q
                                // columns, or bill-shaped data that carries a sod_billno column,
                                // which is cut down to Product_Code and Quantity and renamed to C
                                // and Q so the code below reads both the same way.
                                if (jsonCookieData.ToLower().Contains("sod_billno"))
                                {
                                    DataView view = new DataView(initialDataSource);
                                    dtProduct = view.ToTable("Selected", false, "Product_Code", "Quantity");
                                    dtProduct.Columns["Product_Code"].ColumnName = "C";
                                    dtProduct.Columns["Quantity"].ColumnName = "Q";
                                }

                                // Builds a comma list of the codes, e.g. rows 101 and 205 give
                                // "101,205".
                                foreach (DataRow orderRow in dtProduct.Rows)
                                {
                                    if (!products.Equals(""))
                                    {
                                        products += ",";
                                    }
                                    products += orderRow["C"].ToString();
                                }

                                if (products.Length > 0)
                                {
                                    SqlConnection conn = Calleria.Tools.Common.SQLConnection.open(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());
                                    SqlCommand cmd = new SqlCommand();
                                    cmd.Connection = conn;
                                    // Each code becomes its own parameter, so two codes give the
                                    // clause in(@code0,@code1) with values bound separately rather
                                    // than spliced into the SQL.
                                    string[] codes = products.Split(',');
                                    string[] codeParams = new string[codes.Length];
                                    for (int i = 0; i < codes.Length; i++)
                                    {
                                        codeParams[i] = "@code" + i;
                                        cmd.Parameters.AddWithValue(codeParams[i], codes[i]);
                                    }
                                    cmd.CommandText = "select prod_code , prod_name,Prod_Recent_SalRate,prod_recent_mrp,qty,prod_mfrshortname,Offer,tax, Prod_CompanyID from QryGetWebProduct where prod_code in(" + string.Join(",", codeParams) + ")";

                                    DataTable productList = new DataTable();
                                    // Load reads the whole result before the helper closes the
                                    // connection, so productList stays usable afterwards.
                                    productList.Load(cmd.ExecuteReader());
                                    Calleria.Tools.Common.SQLConnection.close(conn);
                                    cmd.Dispose();

                                    foreach (DataColumn col in productList.Columns)
                                    {
                                        var colStr = col.DataType.ToString();
                                    }
                                     
                                    // Matches each JSON line to its product row by comparing codes
                                    // as strings. Lines whose code is not returned by
                                    // QryGetWebProduct drop out here, and the output keeps the
                                    // order of dtProduct.
                                    var dataList =
                                        (from t1 in dtProduct.AsEnumerable()
                                         join t2 in productList.AsEnumerable() on t1["C"].ToString() equals t2["prod_code"].ToString() into g
                                         from x in g
                                         where x["prod_code"].ToString() == t1["C"].ToString()
                                         select new
                                         {
                                             Code = t1["C"],
                                             Name = x["prod_name"],
                                             Price = x["Prod_Recent_SalRate"],
                                             MRP = x["prod_recent_mrp"],
                                             Stock = x["qty"],
                                             Mfr = x["prod_mfrshortname"],
                                             Offer = x["Offer"],
                                             Tax = x["tax"],
                                             OrderQty = t1["Q"],
                                             CompanyId = x["Prod_CompanyID"]

                                         }).ToList();

                                    // Each matched line is fed through the same controls the user
                                    // fills by hand. AddRowWithData uses only the code before the
                                    // first tilde and re-reads the product details itself. A code
                                    // that appears twice ends up as one grid row with the two
                                    // quantities added.
                                    foreach (var order in dataList)
                                    {
                                        //acode~descr~srate~mrate~salqty~mfr shortname~offers~tax
                                        txtProductCode.Text = order.Code + "~" + order.Name + "~" + order.Price + "~" + order.MRP + "~" + order.Stock + "~" + order.Mfr + "~" + order.Offer + "~" + order.Tax + "~" + order.CompanyId;
                                        Product.Text = order.Name.ToString();
                                        txtQuantity.Text = order.OrderQty.ToString();
                                        AddRowWithData();
                                    }

                                    // Rewrites the cookie from the rebuilt table, so lines that
                                    // could not be matched are left out of it. The limit check
                                    // runs in load mode with no alert, counting the loaded rows
                                    // without adding one.
                                    cookiessave();
                                    checkMaximumItemAllowed(true, true);
                                }

                            }
                        }
                        catch
                        {
                            // Any failure while parsing or replaying falls back to an empty order
                            // rather than a partly built one.
                            SetInitialRow();
                        }
                    }
                    else
                    { 
                        SetInitialRow();
                    }

                }
                catch
                {
                    SetInitialRow();
                }

                BindCustomer();
                // uType "C" always hides the stock-order labels; for any other user type they show
                // only when the WOShowonlystockvalue configuration value is exactly "1".
                if (Session["UserID"] != null & Session["uType"] != null)
                {
                    string showStock = (from a in db.configurations
                                  where a.Conf_name == "WOShowonlystockvalue"
                                  select a.conf_value).FirstOrDefault();

                    if (Session["uType"].ToString()==("C"))
                    {
                        lblstockorder.Visible = false;
                        lblstockorder1.Visible = false;
                    }
                    else if (showStock == ("1"))
                    {
                        lblstockorder.Visible = true;
                        lblstockorder1.Visible = true;
                    }
                    else
                    {
                        lblstockorder.Visible = false;
                        lblstockorder1.Visible = false;
                    }
                }
                // Clears the inputs that the replay loop filled, so the user starts with empty
                // product and quantity fields.
                txtProductCode.Text = string.Empty;
                Product.Text = string.Empty;
                txtQuantity.Text = string.Empty;

            }

            // These parameters arrive after the redirect from btnPlaceOrder_Click: success=TRUE
            // shows the confirmation popup, and when a default parameter is also present a plain
            // alert is written instead.
            if (Request.QueryString["success"] != null)
            {
                if (Request.QueryString["default"] != null)
                {
                    Response.Write("<script type=\"text/javascript\">alert('Some Error occures ');</script>");
                }
                else
                {
                    if (Request.QueryString["success"].ToString() == "TRUE")
                    {

                        DisplayError("Order Placed successfully..");
                    }
                }
            }
            Product.Focus();
        }

        /// <summary>
        /// Clears the whole order: SetInitialRow puts a fresh empty table in the session, the
        /// summary labels go back to zero, both buttons are hidden, and the cookie is rewritten as
        /// an empty JSON array.
        /// </summary>
        protected void DeleteRecord(object sender, EventArgs e)
        {
            ClientScript.RegisterStartupScript(GetType(), "alert", "alert('Record Deleted.')", true);
            SetInitialRow();

            lblOrderValue.Text = "0.00";
            lblstockorder.Text = "0";
            IblTotalItem.Text = "0";
            IblTotalQty.Text = "0.00";
            btnPlaceOrder.Visible = false;
            btnDelete.Visible = false;
            cookiessave();
        }

        protected void Refresh_Click(object sender, EventArgs e)
            {
            // The redirect produces a fresh GET, so Page_Load rebuilds the grid from the cookie.
            Response.Redirect("OrderPage.aspx");
        }
        

        /// <summary>
        /// Reads active customers ordered by name into a local table through the shared connection;
        /// any database error is logged and shown through DisplayError.
        /// </summary>
        private void BindCustomer()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Select Cus_Name, Cus_Mobile, Cus_Place, Cus_Code from customer_master where cus_activemode = 1 order by Cus_Name", connSql);
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);

            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }

        }

        /// <summary>
        /// Runs the getCustomerMasterData_WO procedure for the customer in txtCustomerCode. For
        /// each row returned it joins address, place and mobile, each followed by a line break and
        /// skipping blank fields. Errors, including a non-numeric customer code, are logged and
        /// shown in the popup.
        /// </summary>
        public void GetCustomerData(int CusID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("getCustomerMasterData_WO", connSql);
                cmd.CommandType = CommandType.StoredProcedure;

                // The argument passed in is replaced by the number in txtCustomerCode, so
                // ddlCustomer_SelectedIndexChanged passing 0 still queries the typed customer.
                CusID = Convert.ToInt32(txtCustomerCode.Text);
                cmd.Parameters.Add(new SqlParameter("@CustId", Convert.ToInt32(CusID)));
                cmd.Parameters.Add(new SqlParameter("@custtimestamp", Convert.ToInt64("0")));

                // The connection is opened only if it is not already open and closed afterwards,
                // leaving it in its closed state for the adapter-based queries that share it.
                if (connSql.State != ConnectionState.Open)
                {
                    connSql.Open();
                }
                using (SqlDataReader dr = cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        string custInfo = "";
                        if (dr["cus_address"].ToString() != "")
                            custInfo += dr["cus_address"].ToString() + "</br>";

                        if (dr["cus_place"].ToString() != "")
                            custInfo += dr["cus_place"].ToString() + "</br>";

                        if (dr["cus_mobile"].ToString() != "")
                            custInfo += dr["cus_mobile"].ToString() + "</br>";
                    }

                }
                if (connSql.State != ConnectionState.Closed)
                {
                    connSql.Close();
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Reads the first ten products by name through the shared connection; errors are logged
        /// and shown in the popup.
        /// </summary>
        private void BindProduct()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("Select top 10 Prod_Code, Prod_Name from Product_Master order by Prod_Name", connSql);
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Defines the twelve-column schema of an order line, every column a string, so quantities
        /// and amounts are converted on each read. Returns null only when building or binding the
        /// table throws.
        /// </summary>
        private DataTable SetInitialRow()
        {
            try
            {
                DataTable dt = new DataTable();

                dt.Columns.Add(new DataColumn("Row_Number", typeof(string)));
                dt.Columns.Add(new DataColumn("Product_Code", typeof(string)));
                dt.Columns.Add(new DataColumn("Product_Name", typeof(string)));
                dt.Columns.Add(new DataColumn("Quantity", typeof(string)));
                dt.Columns.Add(new DataColumn("Free", typeof(string)));
                dt.Columns.Add(new DataColumn("Offer", typeof(string)));
                dt.Columns.Add(new DataColumn("Price", typeof(string)));
                dt.Columns.Add(new DataColumn("MRP", typeof(string)));
                dt.Columns.Add(new DataColumn("Total", typeof(string)));
                dt.Columns.Add(new DataColumn("Tax", typeof(string)));
                dt.Columns.Add(new DataColumn("CompanyID", typeof(string)));
                dt.Columns.Add(new DataColumn("Stock", typeof(string)));

                // This session entry is the one copy of the order that AddRowWithData, the grid
                // events, cookiessave, SetPreviousData and ProductFromGrid all read and write.
                Session["CurrentTable"] = dt;

                gvProducts.DataSource = dt;
                gvProducts.DataBind();
                return dt;
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Validates the product and quantity inputs, then either appends a new row or merges into
        /// the existing row for that code, recomputes the totals and rebinds the grid. Returns
        /// false with a message on validation failure, false with no message on any exception, and
        /// true once the grid is updated.
        /// </summary>
        private bool AddRowWithData()
        {
            try
            {
                
                lblError.Text = "";
                
                // All spaces are stripped before the test, so a name of only spaces counts as
                // empty.
                var productName = Product.Text.Trim().Replace(" ", "");

                if (productName.Equals(""))
                {
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = "Please select the product name.";
                    return false;
                }

                int qty = 0;
                // TryParse leaves 0 on text that is not a number, so "abc" and "0" both fail the
                // check below.
                int.TryParse(txtQuantity.Text, out qty);

                if (qty < 1)
                {
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = "Please enter the quantity value graterthan zero.";
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myScript", "document.getElementById('" + txtQuantity.ClientID + "').value = '';", true);
                    txtQuantity.Focus();
                    return false;
                }

                string[] products = txtProductCode.Text.Split(new[] { '~' });
                // Only the leading code is taken from the tilde string. A non-numeric code throws,
                // and the outer catch returns false without a message.
                int acode = Convert.ToInt32(products[0]);

                //acode~descr~srate~mrate~salqty~mfr shortname~offers~tax~companyid as stored for the product
                products = GetProductDetails(acode);
                // A code with no row in QryGetWebProduct gives null and is treated like a missing
                // product selection. Otherwise the array holds, in order: code, name, sale rate,
                // MRP, stock quantity, manufacturer, offer, tax and company id.
                if (products == null)
                {
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = "Please select the product name.";
                    return false;
                }

                // Line amount before tax, e.g. 3 × 12.50 = 37.50.
                decimal amount = qty * Convert.ToDecimal(products[2]);

                // Any amount under 1 is rejected, not only a zero price: 1 × 0.50 = 0.50 also
                // fails here.
                if (amount < 1)
                {
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = "Unable to add row, Due to price value is zero.";
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myScript", "document.getElementById('" + txtQuantity.ClientID + "').value = '';", true);
                    txtQuantity.Focus();
                    return false;
                }
                 

                if (Session["CurrentTable"] != null)
                {

                    DataTable dtCurrentTable = (DataTable)Session["CurrentTable"];
                    // acode is an int, so the filter text holds only digits, e.g.
                    // Product_Code='101'.
                    DataRow[] orderRow = dtCurrentTable.Select("Product_Code='" + acode.ToString() + "'");
                    int orderItemCount = orderRow.Length;

                    if (orderItemCount.Equals(0))
                    {

                        int rowCount = dtCurrentTable.Rows.Count;

                        DataRow drCurrentRow = null;
                        drCurrentRow = dtCurrentTable.NewRow();
                        // Row numbers run from 1, e.g. a table holding 3 rows gives the new row
                        // number 4.
                        drCurrentRow["Row_Number"] = rowCount + 1;
                        drCurrentRow["Product_Code"] = acode;
                        drCurrentRow["Product_Name"] = products[1];
                        drCurrentRow["Quantity"] = qty;
                        drCurrentRow["Free"] = "0";
                        drCurrentRow["MRP"] = products[3];
                        drCurrentRow["Price"] = products[2];
                        // The total adds tax as a percent and rounds to two places: 37.50 at tax
                        // 12 gives 37.50 + 4.50 = 42.00. Math.Round without a mode rounds
                        // midpoints to the even digit.
                        drCurrentRow["Total"] = Math.Round(amount + ((amount * Convert.ToDecimal(products[7])) / 100), 2);
                        drCurrentRow["Tax"] = products[7];
                        drCurrentRow["Offer"] = products[6];
                        drCurrentRow["CompanyID"] = products[8];
                        drCurrentRow["Stock"] = products[4];
                     
                        dtCurrentTable.Rows.Add(drCurrentRow);
                    }
                    else
                    {
                        int orderqty = 0;
                        int.TryParse(orderRow[0]["Quantity"].ToString(), out orderqty);
                        // On a repeat code the quantities are added, e.g. 2 already ordered plus 3
                        // gives 5. The amount uses the freshly read sale rate and the tax stored
                        // in the row.
                        amount = (qty + orderqty) * Convert.ToDecimal(products[2]);
                        orderRow[0]["Quantity"] = qty + orderqty;
                        orderRow[0]["Total"] = Math.Round(amount + ((amount * Convert.ToDecimal(orderRow[0]["Tax"].ToString())) / 100), 2); 
                    }

                    // Marks every row as unchanged, so the Delete and AcceptChanges pair in
                    // gvProducts_RowDeleting removes a row at once instead of leaving it as
                    // deleted.
                    dtCurrentTable.AcceptChanges();
                    Session["CurrentTable"] = dtCurrentTable;

                   int  totalqty = 0;
                   decimal grandTotal = 0;
                   decimal stockOrderTotal = 0;

                    // Totals are recomputed from every row rather than adjusted. Only rows whose
                    // Stock converts to a value above zero count toward the stock-order total.
                    for (int i = 0; i < dtCurrentTable.Rows.Count; i++)
                    {
                        totalqty += Convert.ToInt32(dtCurrentTable.Rows[i]["Quantity"]);
                        grandTotal += Convert.ToDecimal(dtCurrentTable.Rows[i]["Total"]);
                        if (Convert.ToDecimal(dtCurrentTable.Rows[i]["Stock"]) > 0)
                        {
                            stockOrderTotal += Convert.ToDecimal(dtCurrentTable.Rows[i]["Total"]);
                        }
                    }
                    lblOrderValue.Text = grandTotal.ToString();
                    lblstockorder.Text = stockOrderTotal.ToString();
                    IblTotalItem.Text = dtCurrentTable.Rows.Count.ToString();
                    IblTotalQty.Text = totalqty.ToString();

                    // Placing or clearing the order is offered only while the grand total is
                    // positive.
                    if (grandTotal > 0)
                    {
                        lblErrorMsg.Text = "";
                        btnPlaceOrder.Visible = true;
                        btnDelete.Visible = true;

                    }
                    else
                    {
                        btnPlaceOrder.Visible = false;
                        btnDelete.Visible = false;
                    }
                    gvProducts.DataSource = dtCurrentTable;
                    gvProducts.DataBind();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one product from QryGetWebProduct by code and returns all nine selected fields as
        /// strings in SELECT order, or null when no row matches; the using blocks close the reader
        /// and connection on every path.
        /// </summary>
        private string[] GetProductDetails(int productCode)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString()))
            using (SqlCommand cmd = new SqlCommand("select prod_code , prod_name,Prod_Recent_SalRate,prod_recent_mrp,qty,prod_mfrshortname,Offer,tax, Prod_CompanyID from QryGetWebProduct where prod_code = @code", conn))
            {
                cmd.Parameters.AddWithValue("@code", productCode);
                conn.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (!rdr.Read())
                    {
                        return null;
                    }
                    string[] values = new string[rdr.FieldCount];
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        values[i] = rdr[i].ToString();
                    }
                    return values;
                }
            }
        }

        /// <summary>
        /// Copies the session rows into the grid's template controls by position. It writes to the
        /// label when the row shows one, and otherwise to the text box of an editable row. Grid
        /// rows must line up with table rows, or the index lookup throws and the error is shown in
        /// the popup.
        /// </summary>
        private void SetPreviousData()
        {
            try
            {
                int rowIndex = 0;
                if (Session["CurrentTable"] != null)
                {
                    DataTable dt = (DataTable)Session["CurrentTable"];
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            Label lblProductCode = (Label)gvProducts.Rows[rowIndex].Cells[1].FindControl("lblProductCode");
                            Label lblProductName = (Label)gvProducts.Rows[rowIndex].Cells[1].FindControl("lblProductName");
                            lblProductCode.Text = dt.Rows[i]["Product_Code"].ToString();
                            lblProductName.Text = dt.Rows[i]["Product_Name"].ToString();

                            Label lblQuantity = (Label)gvProducts.Rows[rowIndex].Cells[2].FindControl("lblQuantity");

                            if (lblQuantity == null)
                            {
                                TextBox txtQuantity = (TextBox)gvProducts.Rows[rowIndex].Cells[2].FindControl("txtQuantity");
                                txtQuantity.Text = dt.Rows[i]["Quantity"].ToString();
                            }
                            else
                                lblQuantity.Text = dt.Rows[i]["Quantity"].ToString();

                            Label lblFree = (Label)gvProducts.Rows[rowIndex].Cells[3].FindControl("lblFree");

                            if (lblFree == null)
                            {
                                TextBox txtFree = (TextBox)gvProducts.Rows[rowIndex].Cells[3].FindControl("txtFree");
                                txtFree.Text = dt.Rows[i]["Free"].ToString();
                            }
                            else
                                lblFree.Text = dt.Rows[i]["Free"].ToString();

                            rowIndex++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }
        }
        
        /// <summary>
        /// Enforces the configured maximum number of order lines and returns false when it is
        /// exceeded. cookiesItemLoad false means a row is about to be added, so one is added to the
        /// count; dontShowAlert suppresses the browser alert but not the label message.
        /// </summary>
        private bool checkMaximumItemAllowed(bool cookiesItemLoad, bool dontShowAlert)
        {
            var success = true;

            var strItem = (from a in db.configurations
                           where a.Conf_name == "WOmaxorderline"
                           select a.conf_value).FirstOrDefault();

            // A missing or empty configuration value becomes "0", and a non-numeric one also
            // leaves maxItemAllowed at 0 through TryParse; either way the limit is off and the
            // method returns true.
            if (strItem == null)
            {
                strItem = "0";
            }
            if (strItem.Equals(""))
            {
                strItem = "0";
            }
            

            int.TryParse(strItem, out maxItemAllowed);

            // The error label is cleared on every call, so a message from an earlier step
            // disappears even when the limit is not hit.
            lblErrorMsg.Visible = false;
            lblErrorMsg.Text = string.Empty;

            if (maxItemAllowed > 0)
            {
                int totalItemShouldBe = gvProducts.Rows.Count;
                if (cookiesItemLoad == false)
                {
                    totalItemShouldBe++;
                }

                // With a limit of 5 and 5 rows, adding gives 6 > 5, which blocks with the save
                // message while the place-order button stays visible. Loading 7 rows gives 7 > 5,
                // which hides the button and asks the user to delete rows.
                if (maxItemAllowed < totalItemShouldBe)
                {
                    string message = "Please Save. Maximum " + maxItemAllowed + " items allowed for each order.";

                    if (cookiesItemLoad)
                    {
                        message = "Maximum " + maxItemAllowed + " items allowed for each order. Please delete the above " + maxItemAllowed + " items.";
                    }

                    if (dontShowAlert == false)
                    {
                        ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('" + message + "')", true);
                    }

                    if (gvProducts.Rows.Count <= maxItemAllowed)
                    {
                        btnPlaceOrder.Visible = true;
                    }
                    else
                    {
                        btnPlaceOrder.Visible = false;
                    }
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = message;

                    success = false;
                }
                else if (gvProducts.Rows.Count > 0)
                {
                    btnPlaceOrder.Visible = true;
                }
            }

            return success;
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            // The line limit is checked before the customer code, so when both fail the limit
            // message is the one shown.
            if (!checkMaximumItemAllowed(false, false))
                return;
            
            if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
            {
                lblErrorMsg.Visible = true;
                lblErrorMsg.Text = "Please select the custome name.";
                return;
            }

            if (AddRowWithData() == false)
            {
                return;
            }

            txtProductCode.Text = ""; txtQuantity.Text = "";
            // The three scripts use different keys, Qty, Prod and ProdVal, so each is emitted;
            // registering them under one key with the same type would keep only the first.
            string script1 = string.Format("javascript:document.getElementById('{0}').value='';", txtQuantity.ClientID);
            ScriptManager.RegisterStartupScript(this, typeof(string), "Qty", script1, true);

            string script2 = string.Format("javascript:document.getElementById('{0}').value='';", txtProductCode.ClientID);
            ScriptManager.RegisterStartupScript(this, typeof(string), "Prod", script2, true);

            string script3 = string.Format("javascript:document.getElementById('{0}').value='';", Product.ClientID);
            ScriptManager.RegisterStartupScript(this, typeof(string), "ProdVal", script3, true);
            Product.Focus();
            cookiessave();
        }

        /// <summary>
        /// Saves only code and quantity as C and Q, e.g. [{"C":"101","Q":"3"}], with a 20-day
        /// expiry; names, prices and tax are re-read from the database when the cookie is loaded.
        /// Failures are only logged, so the page carries on with the previous cookie state.
        /// </summary>
        void cookiessave()
        {
            try
            {
                myCookie.Value = "";
                Response.Cookies.Add(myCookie);

                string jsonCookieData;

                DataTable dt = (DataTable)Session["CurrentTable"];

                DataView view = new DataView(dt);
                DataTable dt2 = view.ToTable("Selected", false, "Product_Code", "Quantity");
                dt2.Columns["Product_Code"].ColumnName = "C";
                dt2.Columns["Quantity"].ColumnName = "Q";

                jsonCookieData = JsonConvert.SerializeObject(dt2);

                myCookie.Value = jsonCookieData;
                myCookie.Expires = DateTime.Now.AddDays(20);
                Response.Cookies.Add(myCookie);
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }
        }

        /// <summary>
        /// e.RowIndex lines up with the session table because the grid is always bound to that
        /// table in its own row order. After removing the row, the remaining rows are renumbered 1
        /// to n, the totals and buttons are recomputed, the cookie is saved, and the grid is
        /// rebound.
        /// </summary>
        protected void gvProducts_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                int rowIndex = Convert.ToInt32(e.RowIndex);

                DataTable dt = (DataTable)Session["CurrentTable"];

                dt.Rows[rowIndex].Delete();
                dt.AcceptChanges();

                Session["CurrentTable"] = dt;

                int qty = 0;
                decimal total = 0;
                decimal stockOrder = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["Row_Number"] = i + 1;
                    qty += Convert.ToInt32(dt.Rows[i]["Quantity"]);
                    total += Convert.ToDecimal(dt.Rows[i]["Total"]);
                    if (Convert.ToDecimal(dt.Rows[i]["Stock"]) > 0)
                    {
                        stockOrder += Convert.ToDecimal(dt.Rows[i]["Total"]);
                    }
                    
                }
                lblOrderValue.Text = total.ToString();
                lblstockorder.Text = stockOrder.ToString();
                IblTotalItem.Text = dt.Rows.Count.ToString();
                IblTotalQty.Text = qty.ToString();
                if (total > 0)
                {
                    btnPlaceOrder.Visible = true;
                    btnDelete.Visible = true;
                }
                else
                {
                    btnPlaceOrder.Visible = false;
                    btnDelete.Visible = false;
                }
                cookiessave();
                gvProducts.DataSource = dt;
                gvProducts.DataBind();

                //Set the maximum item text
                checkMaximumItemAllowed(true, true);

            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }
        }
                
        /// <summary>
        /// The client function ShowPopup displays lblError. The script is registered under the key
        /// alert, so in one response only the first script registered with this type and key is
        /// emitted, which DeleteRecord also uses.
        /// </summary>
        public void DisplayError(string sMsg)
        {
            ClientScript.RegisterStartupScript(GetType(), "alert", "ShowPopup();", true);
            lblError.Text = sMsg;
        }

        protected void ddlCustomer_SelectedIndexChanged(object sender, EventArgs e)
        {
            GetCustomerData(0);
        }

        /// <summary>
        /// Turns each session row into an OrderContract for the given customer. The Free column
        /// goes into OrderNo, with an empty value giving 0, and prodcompanyid ends up as the row's
        /// CompanyID. With no session table the list is empty, and any conversion error is rethrown
        /// with its message only.
        /// </summary>
        public List<OrderContract> ProductFromGrid(int custCode)
        {
            try
            {
                List<OrderContract> ProList = new List<OrderContract>();

                if (Session["CurrentTable"] != null)
                {

                    DataTable dtCurrentTable = (DataTable)Session["CurrentTable"];

                    foreach (DataRow row in dtCurrentTable.Rows)
                    {
                        var oder = new OrderContract();

                        oder.BillNo = 0;
                        oder.Custcompanyid = 0;
                        oder.CustomerCode = custCode;
                        oder.DateTime = DateTime.Now;
                        oder.OrderCount = Convert.ToInt32(row["Quantity"]);
                        oder.OrderNo = string.IsNullOrEmpty(row["Free"].ToString()) ? 0 : Convert.ToInt32(row["Free"]);
                        oder.OrderRemark = "";
                        oder.prodcompanyid = 0;
                        oder.ProductCode = Convert.ToInt32(row["Product_Code"]);
                        oder.ProductMRP = Convert.ToDouble(row["MRP"]);
                        oder.ProductSaleRate = Convert.ToDouble(row["Price"]);
                        oder.prodcompanyid = Convert.ToInt32(row["CompanyID"]);
                        oder.UserId = 0;

                        ProList.Add(oder);
                    }

                }

                return ProList;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rows are grouped by product company id and each group is saved as its own sales order,
        /// e.g. rows from companies 1, 1 and 2 give two transactions. A non-numeric customer code
        /// or any save error is logged and shown in the popup, with the cookie left in place.
        /// </summary>
        protected void btnPlaceOrder_Click(object sender, EventArgs e)
        {
            int rowIndex = 0;

            try
            {
                var customerCode = Convert.ToInt32(txtCustomerCode.Text);

                List<OrderContract> orders = ProductFromGrid(customerCode);

                List<List<OrderContract>> orderByCompanyCode =
                                 (from u in orders
                                  group u by u.prodcompanyid into grp
                                  select grp.ToList()).ToList();

                // The shared connection string and transaction year are set before any SaveData
                // work, because the save routines read them from these globals.
                GarreDor.Common.GlobalVariables.ConnectionString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString();
                GarreDor.Common.GlobalVariables.TranYear = (new GarreDor.Common.DatabaseUtil().GetValue("Select top 1 fyd_tranyear from FinancialYear_details where fyd_isdefault=1", "2016_2017", true)).ToString();

                string writeLogData = ConfigurationManager.AppSettings["WriteLogDataCollection"].ToString();

                foreach (var ord in orderByCompanyCode)
                {
                    // Serial numbers restart at 1 for each company group, so every saved
                    // transaction numbers its own lines from 1.
                    rowIndex = 0;
                    var tranHeader = new GarreDor.Common.TransactionHeaderData();
                    var tranDetail = new ObservableCollection<GarreDor.Common.TransactionData>();
                    var saveData = new GarreDor.Common.SaveData(1);
                    tranHeader.ClearData();


                    string detailData = "";
                    string headerData = "";

                    foreach (OrderContract order in ord)
                    {
                        rowIndex++;
                        var detail = new GarreDor.Common.TransactionData();

                        // The company code is set for every row, and the header is overwritten per
                        // row with the same customer, remarks and company, so the header holds the
                        // group's values when the transaction is saved.
                        GarreDor.Common.GlobalVariables.companyCode = order.prodcompanyid;
                        
                        tranHeader.Code = order.CustomerCode;
                        tranHeader.Remarks = order.OrderRemark;
                        tranHeader.DrName = "W";
                        tranHeader.Name = "";
                        tranHeader.CompanyCode = order.prodcompanyid;
                        // In a custom format "/" is the culture's date separator, so cultures that
                        // use dashes would give dd-MM-yyyy; the Replace turns those dashes back
                        // into slashes.
                        tranHeader.BillDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");

                        detail.ProductCode = order.ProductCode;
                        detail.Qty = order.OrderCount.ToString();
                        detail.Free = order.OrderNo.ToString();
                        detail.PRate = 0;
                        // Rates are held as double in OrderContract and converted to decimal
                        // through their string form.
                        detail.Rate = decimal.Parse(order.ProductSaleRate.ToString());
                        detail.SRate = decimal.Parse(order.ProductSaleRate.ToString());
                        detail.MRPRate = decimal.Parse(order.ProductMRP.ToString());
                        // Base unit and tax code come from Product_Master, one query per line,
                        // rather than from the grid values.
                        detail.BaseUnit = (from a in db.Product_Masters where a.Prod_Code == order.ProductCode select a.Prod_BaseUnit).FirstOrDefault();
                        detail.TaxCode = (from a in db.Product_Masters where a.Prod_Code == order.ProductCode select a.Prod_Recent_SalTax).FirstOrDefault();
                        detail.Sno = rowIndex;
                        detail.RowSerial = rowIndex;
                        tranDetail.Add(detail);
                        
                        saveData.SaveCurrentRow(SaveData.SalesOrder, tranHeader, detail, true);

                        // When the WriteLogDataCollection setting is "1", every property of the
                        // detail is dumped by reflection as name = value pairs for the information
                        // log.
                        if (writeLogData.Equals("1"))
                        {
                            string tmpString = "";

                            foreach (PropertyInfo prop in detail.GetType().GetProperties())
                            {
                                tmpString += (prop.Name + " = " + prop.GetValue(detail, null) + ",");
                            }
                            detailData += tmpString + Environment.NewLine;
                        }
                    }

                    if (tranDetail.Count > 0)
                    {
                        if (writeLogData.Equals("1"))
                        {
                            foreach (PropertyInfo prop in tranHeader.GetType().GetProperties())
                            {
                                headerData += (prop.Name + " = " + prop.GetValue(tranHeader, null) + ",");
                            }
                        }
                       
                        // Totals are calculated over the full detail list before SaveTransaction
                        // writes the header and its lines.
                        saveData.CalculateTotal(SaveData.SalesOrder, tranHeader, tranDetail, true, true, false);
                        saveData.SaveTransaction(SaveData.SalesOrder, tranHeader, tranDetail);
                         
                        if (writeLogData.Equals("1"))
                        {
                            try
                            {
                                Log.writeInformation(Environment.NewLine + "Sales Order Header" + Environment.NewLine + headerData + Environment.NewLine + "Sales Order Detail" + Environment.NewLine + detailData);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                
                try
                {
                    // Emptying the cookie means the GET after the redirect finds no data, so
                    // Page_Load calls SetInitialRow and the session order is emptied as well.
                    myCookie.Value = "";
                    Response.Cookies.Add(myCookie);
                }
                catch
                {
                }

                // Passing false ends the response without aborting the thread, so no
                // ThreadAbortException reaches the catch below.
                Response.Redirect("OrderPage.aspx?success=TRUE", false);

            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }

            

        }

        /// <summary>
        /// Handles a quantity typed into a grid row. The new value replaces the stored quantity
        /// instead of adding to it, and the row total is recomputed with its stored price and tax:
        /// 4 × 25 at tax 5 gives 100 + 5 = 105.00. A value below 1 restores the old quantity and
        /// returns before anything else changes.
        /// </summary>
        protected void txtQuantity_TextChanged(object sender, EventArgs e)
        {
            decimal tax = 0;
            int qty = 0;

            try
            {

                TextBox txtbox = sender as TextBox;
                // The text box sits inside a grid row, so its naming container gives the row index
                // that matches the session table row.
                GridViewRow gridRow = txtbox.NamingContainer as GridViewRow;

                int rowIndex = gridRow.RowIndex;
                
                if (Session["CurrentTable"] != null)
                {

                    DataTable dtCurrentTable = (DataTable)Session["CurrentTable"];
                    int.TryParse(txtbox.Text, out qty);
                    if (qty < 1)
                    {
                        txtbox.Text = dtCurrentTable.Rows[rowIndex]["Quantity"].ToString();
                        return;
                    }
                    else
                        dtCurrentTable.Rows[rowIndex]["Quantity"] = qty;

                    // The lower-case name still finds the Tax column because DataTable column
                    // lookup ignores case when no other column differs only by case.
                    tax = Convert.ToDecimal(dtCurrentTable.Rows[rowIndex]["tax"]) / 100;

                    //reset the amount
                    decimal amount = qty * Convert.ToDecimal(dtCurrentTable.Rows[rowIndex]["Price"]);

                    dtCurrentTable.Rows[rowIndex]["Total"] = Math.Round(amount + (amount * tax), 2);

                    Session["CurrentTable"] = dtCurrentTable;
                    gvProducts.DataSource = dtCurrentTable;
                    gvProducts.DataBind();

                    // The cookie is saved after the row change, so the new quantity survives a
                    // reload; the totals below are recomputed over all rows the same way
                    // AddRowWithData does.
                    cookiessave();
                    int totalqty = 0;
                    decimal grandTotal = 0;
                    decimal stockOrderTotal = 0;

                    for (int i = 0; i < dtCurrentTable.Rows.Count; i++)
                    {
                        totalqty += Convert.ToInt32(dtCurrentTable.Rows[i]["Quantity"]);
                        grandTotal += Convert.ToDecimal(dtCurrentTable.Rows[i]["Total"]);
                        if (Convert.ToDecimal(dtCurrentTable.Rows[i]["Stock"]) > 0)
                        {
                            stockOrderTotal += Convert.ToDecimal(dtCurrentTable.Rows[i]["Total"]);
                        }
                    }
                    lblOrderValue.Text = grandTotal.ToString();
                    lblstockorder.Text = stockOrderTotal.ToString();
                    IblTotalItem.Text = dtCurrentTable.Rows.Count.ToString();
                    IblTotalQty.Text = totalqty.ToString();

                    if (grandTotal > 0)
                    {
                        btnPlaceOrder.Visible = true;
                        btnDelete.Visible = true;
                    }
                    else
                    {
                        btnPlaceOrder.Visible = false;
                        btnDelete.Visible = false;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                DisplayError(ex.Message);
            }

        }

        /// <summary>
        /// Static page method that client script calls for product-name suggestions. The pattern
        /// matches the search text anywhere in the name, so empty text matches every product, and
        /// DISTINCT returns each name once.
        /// </summary>
        [WebMethod]
        public static List<string> GetAutoCompleteData(string products)
        {
            List<string> getproducts = new List<string>();
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString()))
            {
                using (SqlCommand cmd = new SqlCommand("select DISTINCT Prod_Name from Product_Master where Prod_Name LIKE '%'+@SearchText+'%'", con))
                {
                    con.Open();
                    cmd.Parameters.AddWithValue("@SearchText", products);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        getproducts.Add(rdr["Prod_Name"].ToString());
                    }
                    return getproducts;
                }
            }
        }
    }
