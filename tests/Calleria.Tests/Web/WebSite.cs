/*
 * Starts the web portal once per test process and hands out its base URL. Reading Root calls
 * Start, which, under a lock, seeds the database, launches serve.sh through bash with an HTTP port
 * and a FastCGI port, and polls a stylesheet until the site answers. Seed writes the report, menu
 * and user rows, then calls SeedOrders for the customer, product, order, invoice and outstanding
 * rows. Each seeding statement deletes its rows by key before inserting them, so seeding again
 * over rows left by an earlier run does not collide on keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calleria.Tests.Support;

namespace Calleria.Tests.Web
{
    // The web portal started as the README starts it (CalleriaWeb/serve.sh: nginx + fastcgi-mono-server4)
    // on a free port, against the SQL Server stand-in, with the rows portal A's jobs need.
    public static class WebSite
    {
        /// <summary>
        /// Serializes Start, so tests that read Root from several threads at once launch a single
        /// server.
        /// </summary>
        static readonly object gate = new object();
        /// <summary>
        /// Set once Process.Start succeeds and never reset. From then on Start returns at once,
        /// even if the wait below later threw.
        /// </summary>
        static Process serve;
        static string root;

        /// <summary>
        /// Every read goes through Start, so only the first read pays for seeding and startup.
        /// </summary>
        public static string Root { get { Start(); return root; } }

        static void Start()
        {
            lock (gate)
            {
                if (serve != null) return;
                Seed();
                // The script path is quoted inside the bash arguments so that a repository path
                // with spaces stays one argument. The two ports follow it as positional arguments.
                int http = SqlStandIn.FreePort(), fcgi = SqlStandIn.FreePort();
                var psi = new ProcessStartInfo("bash", string.Format("\"{0}\" {1} {2}", Path.Combine(SqlStandIn.RepoRoot, "CalleriaWeb", "serve.sh"), http, fcgi))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                // These values reach serve.sh only through its environment. The run directory is
                // named after the HTTP port, so two servers on different ports get separate
                // directories.
                psi.EnvironmentVariables["SQL_PORT"] = SqlStandIn.Port.ToString();
                psi.EnvironmentVariables["PARENT_PID"] = Process.GetCurrentProcess().Id.ToString();
                psi.EnvironmentVariables["RUN_DIR"] = Path.Combine(Path.GetTempPath(), "calleriaweb-test-" + http);
                serve = Process.Start(psi);
                // Output and error are redirected and then drained asynchronously into empty
                // handlers. This discards the script's chatter, and because the pipes are read, a
                // full pipe cannot stall the child process.
                serve.OutputDataReceived += (s, e) => { };
                serve.ErrorDataReceived += (s, e) => { };
                serve.BeginOutputReadLine();
                serve.BeginErrorReadLine();
                // Set before polling, because the readiness probe below builds its URL from it.
                root = "http://127.0.0.1:" + http + "/";
                // Up to 120 probes, 500 ms apart, which is about a minute of sleeping. Each
                // probe's own request time comes on top of that.
                for (int i = 0; i < 120; i++)
                {
                    try
                    {
                        // A 200 for this static stylesheet means the server answers. A
                        // WebException (refused connection or an error status) just means the site
                        // is not ready yet, so polling retries.
                        using (var r = (HttpWebResponse)WebRequest.Create(root + "Styles/site.css").GetResponse())
                            if (r.StatusCode == HttpStatusCode.OK) return;
                    }
                    catch (WebException) { }
                    // If the script has exited, stop waiting and fail at once instead of sleeping
                    // out the remaining tries.
                    if (serve.HasExited) break;
                    Thread.Sleep(500);
                }
                throw new InvalidOperationException("CalleriaWeb/serve.sh did not serve the site");
            }
        }


        // Users: 9105 Asha (Admin, active, rights to every menu), 9106 Ravi (Sales Rep, login
        // deactivated). Report 901 lists the users with a grand total under the column group
        // "Sales team"; its names link to report 902; its menu 9102 is a dashboard button, as is
        // 9103 (under menu 9104) of report 903 (the products' tax, a decimal(18,2), ordered by two columns).
        static void Seed()
        {
            // Report 901 computes amount as rep_code × 1.5, so user 9105 gets 13657.5, and its
            // detail row rounds that to 2 decimals. Column group 9001 spans both of its columns.
            // Link 9901 makes field 9011 (rep_name) open report 902. Menus 9101 and 9104 are top
            // level (parent 0), 9102 sits under 9101 and 9103 under 9104. User 9105 gets all four
            // menus and user 9106 gets none.
            SqlStandIn.Execute(@"
delete from company_master where cmp_id=1;
insert into company_master (cmp_id, cmp_name, cmp_type) values (1, 'Calleria Pharma', 'HO');
delete from designation_master where dsm_id in (41, 42);
insert into designation_master (dsm_id, dsm_name) values (41, 'Admin');
insert into designation_master (dsm_id, dsm_name) values (42, 'Sales Rep');
delete from rep_master where rep_code in (9105, 9106);
insert into rep_master (rep_code, rep_name, rep_designation, rep_username, rep_password, rep_web_active, rep_companys) values (9105, 'Asha', 41, 'asha', 'pw5', 1, '1');
insert into rep_master (rep_code, rep_name, rep_designation, rep_username, rep_password, rep_web_active, rep_companys) values (9106, 'Ravi', 42, 'ravi', 'pw6', 0, '1');
delete from web_report_header where wrh_id=901;
insert into web_report_header (wrh_id, wrh_name, wrh_query, wrh_group_field, wrh_show_total, wrh_grid_width_precentage, wrh_page)
 values (901, 'Sales by rep', 'select rep_name, dsm_name, rep_code * 1.5 as amount from rep_master inner join designation_master on dsm_id=rep_designation where rep_code between 9100 and @UserId', '', 1, 90, '');
delete from web_report_detail where wrd_wrh_id=901;
insert into web_report_detail (wrd_id, wrd_wrh_id, wrd_field_name, wrd_caption, wrd_field_datatype, wrd_display_order) values (9011, 901, 'rep_name', 'Name', 'string', 1);
insert into web_report_detail (wrd_id, wrd_wrh_id, wrd_field_name, wrd_caption, wrd_field_datatype, wrd_display_order, wrd_use_roundoff, wrd_roundoff_decimal) values (9012, 901, 'amount', 'Amount', 'double', 2, 1, 2);
delete from web_report_header where wrh_id=903;
insert into web_report_header (wrh_id, wrh_name, wrh_query) values (903, 'Tax', 'select Prod_Name, Prod_Tax_vat from Product_Master where Prod_Code in (98801, 98802) order by Prod_CompanyID, Prod_Code');
delete from web_report_detail where wrd_wrh_id=903;
insert into web_report_detail (wrd_id, wrd_wrh_id, wrd_field_name, wrd_caption, wrd_field_datatype, wrd_display_order) values (9031, 903, 'Prod_Name', 'Product', 'string', 1), (9032, 903, 'Prod_Tax_vat', 'Tax', 'double', 2);
delete from web_report_header where wrh_id=902;
insert into web_report_header (wrh_id, wrh_name, wrh_page) values (902, 'Rep detail', 'dashboard.aspx');
delete from web_link_report where wlr_id=9901;
insert into web_link_report (wlr_id, wlr_wrh_id, wlr_wrd_id, wlr_link_wrh_id) values (9901, 901, 9011, 902);
delete from web_column_group_header where wcgh_id=9001;
insert into web_column_group_header (wcgh_id, wcgh_wrh_id, wcgh_caption, wcgh_order, wcgh_column_span_count) values (9001, 901, 'Sales team', 1, 2);
delete from web_report_menus where wrm_id in (9101, 9102, 9103, 9104);
insert into web_report_menus (wrm_id, wrm_name, wrm_parent_id, wrm_screen_id, wrm_order) values (9101, 'Reports', 0, 0, 1);
insert into web_report_menus (wrm_id, wrm_name, wrm_parent_id, wrm_screen_id, wrm_order, wrm_isdashboard, wrm_isdashboard_caption, wrm_dashboard_order) values (9102, 'Sales by rep', 9101, 901, 1, 1, 'Sales', 1);
insert into web_report_menus (wrm_id, wrm_name, wrm_parent_id, wrm_screen_id, wrm_order, wrm_isdashboard, wrm_isdashboard_caption, wrm_dashboard_order) values (9104, 'Stock', 0, 0, 2, 0, '', 0), (9103, 'Tax', 9104, 903, 1, 1, 'Tax', 2);
delete from web_report_user_menu where wrum_user_id in (9105, 9106);
insert into web_report_user_menu (wrum_user_id, wrum_menu_id, wrum_user_designation_id) values (9105, 9101, 41);
insert into web_report_user_menu (wrum_user_id, wrum_menu_id, wrum_user_designation_id) values (9105, 9102, 41);
insert into web_report_user_menu (wrum_user_id, wrum_menu_id, wrum_user_designation_id) values (9105, 9103, 41), (9105, 9104, 41);");
            // Runs after the report rows, so one Seed call prepares both portals.
            SeedOrders();
        }

        // Portal B: customer 9701 (rep Ravi) with orders 11 (today, 2 lines), 12 (yesterday),
        // 13 (unsaved), invoice 501 (today), outstanding bills 401 and 402; products 98801 (in stock)
        // and 98802.
        static void SeedOrders()
        {
            // Today's and yesterday's dates are formatted as dd/MM/yyyy strings and bound as @p0
            // and @p1. @p2 binds the DateTime itself. The invoice XML splices @p0 into its
            // Billdate by SQL string concatenation.
            string today = DateTime.Today.ToString("dd/MM/yyyy"), yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
            // Order 13 alone has soh_billmode 1. FinancialYear_details is emptied completely, not
            // by key, leaving a single default year that every order and detail row uses.
            SqlStandIn.Execute(@"
delete from Customer_Master where cus_code=9701;
insert into Customer_Master (cus_code, Cus_Name, Cus_Address, Cus_repcode, cus_activemode, cus_web_password) values (9701, 'Medico Stores', '1 Main Road', 9106, 1, 'c701');
delete from Product_Master where Prod_Code in (98801, 98802);
insert into Product_Master (Prod_Code, Prod_Name, prod_recent_salrate, prod_recent_mrp, Prod_Tax_vat, Prod_CompanyID, Prod_totalstock) values (98801, 'Paracetamol 500', 10, 12, 5, 1, 100);
insert into Product_Master (Prod_Code, Prod_Name, prod_recent_salrate, prod_recent_mrp, Prod_Tax_vat, Prod_CompanyID, Prod_totalstock) values (98802, 'Cough Syrup', 50, 60, 12, 1, 0);
delete from FinancialYear_details;
insert into FinancialYear_details (fyd_tranyear, fyd_isdefault) values ('2026_2027', 1);
delete from salesorder_header where soh_customercode=9701;
insert into salesorder_header (soh_billno, soh_billdate, soh_customercode, soh_companyid, soh_tranyear, soh_billmode, soh_netamount) values (11, @p0, 9701, 1, '2026_2027', 0, 150);
insert into salesorder_header (soh_billno, soh_billdate, soh_customercode, soh_companyid, soh_tranyear, soh_billmode, soh_netamount) values (12, @p1, 9701, 1, '2026_2027', 0, 50);
insert into salesorder_header (soh_billno, soh_billdate, soh_customercode, soh_companyid, soh_tranyear, soh_billmode, soh_netamount) values (13, @p0, 9701, 1, '2026_2027', 1, 20);
delete from sales_invoice_web where siw_cust_code=9701;
insert into sales_invoice_web (siw_companyid, siw_cust_code, siw_billno, siw_ordertype, siw_billdate, siw_billamount, siw_xml)
 values (1, 9701, 501, 'Credit', @p2, 105, '<NewDataSet><Table><Billno>501</Billno><Billdate>' + @p0 + '</Billdate><Product>Paracetamol 500</Product><Qty>10</Qty></Table></NewDataSet>');
delete from outstanding_detail where osd_cus_code=9701;
insert into outstanding_detail (osd_cus_code, osd_billno, osd_billdate, osd_billamount, osd_balance) values (9701, 401, '2026-11-01', 200, 150);
insert into outstanding_detail (osd_cus_code, osd_billno, osd_billdate, osd_billamount, osd_balance) values (9701, 402, '2026-11-20', 300, 300);", "calleria", today, yesterday, DateTime.Today);
            // The header inserts do not supply soh_seqno, so it is read back here to tie each
            // detail line to its order.
            foreach (System.Data.DataRow order in SqlStandIn.Query("select soh_seqno, soh_billno from salesorder_header where soh_customercode=9701").Rows)
            {
                int billno = Convert.ToInt32(order["soh_billno"]);
                SqlStandIn.Execute("insert into salesorder_detail (sod_seqno, sod_billno, sod_sno, sod_product_code, sod_qty, sod_companyid, sod_tranyear) values (@p0, @p1, 1, @p2, @p3, 1, '2026_2027')",
                    "calleria", order["soh_seqno"], billno, billno == 12 ? 98802 : 98801, billno == 11 ? 10 : 2);
                // Only order 11 gets a second line, 1 of 98802, which gives it the two lines the
                // comment above describes.
                if (billno == 11)
                    SqlStandIn.Execute("insert into salesorder_detail (sod_seqno, sod_billno, sod_sno, sod_product_code, sod_qty, sod_companyid, sod_tranyear) values (@p0, 11, 2, 98802, 1, 1, '2026_2027')", "calleria", order["soh_seqno"]);
            }
        }
    }
}
