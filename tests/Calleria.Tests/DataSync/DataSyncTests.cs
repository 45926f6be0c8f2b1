/*
 * Runs the DataSync service under mono-service and drives its table and API sync classes directly
 * against SqlStandIn's calleria and calleriawo databases. Each test gets its own install folder
 * from NewInstall. The constructor points the global install path at that folder, reads its
 * settings, and leaves one active web-order server row aimed at calleriawo. Table passes are set
 * up as rows in DataSync_Table_List and its field, child and max-value lists, then run by
 * constructing dataSync. API passes run ThirdPartyAPISync against ApiStandIn, an in-process HTTP
 * listener. The results, including the stored timestamp watermarks, are read back by query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Calleria.DataSync;
using Calleria.Tests.Support;
using GarreDor.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calleria.Tests.DataSync
{
    // The DataSync service's start under mono-service, and its syncs, each called as the
    // service calls it just behind its licence checks (the licence check refuses here).
    [Collection("GlobalVariables")]
    public class DataSyncTests
    {
        /// <summary>
        /// Creates a temp folder whose name ends in the first 8 hex digits of a new GUID, so no two
        /// tests share one. Config.ini is copied from the repository's install folder, and each
        /// SqlPort= line is set to SqlStandIn's port; (?m) makes ^ and $ match at every line. With
        /// bin set, the top-level files of install/Bin are copied too, since Directory.GetFiles
        /// does not recurse.
        /// </summary>
        static string NewInstall(bool bin = false)
        {
            string folder = Path.Combine(Path.GetTempPath(), "calleria-datasync-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            string ini = File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot, "install", "Config.ini"));
            File.WriteAllText(Path.Combine(folder, "Config.ini"), Regex.Replace(ini, @"(?m)^SqlPort=.*$", "SqlPort=" + SqlStandIn.Port));
            if (bin)
            {
                Directory.CreateDirectory(Path.Combine(folder, "Bin"));
                foreach (string f in Directory.GetFiles(Path.Combine(SqlStandIn.RepoRoot, "install", "Bin")))
                    File.Copy(f, Path.Combine(folder, "Bin", Path.GetFileName(f)));
            }
            return folder;
        }

        /// <summary>The service's settings (Config.ini on the stand-in) and the remote web-order database calleriawo.</summary>
        public DataSyncTests()
        {
            // The install path is set before ReadINI runs. Every test in the GlobalVariables
            // collection shares these statics, and xUnit runs the tests of one collection one at a
            // time.
            GlobalVariables.mServerArgumentInstallationPath = NewInstall();
            GlobalVariables.ReadINI();
            // Clears WebOrder_Server_Setting and leaves a single active row for the local server
            // on SqlStandIn's port, user and password, with calleriawo as its database. @p0..@p2
            // bind in order to the values after the database argument.
            SqlStandIn.Execute("delete from WebOrder_Server_Setting; insert into WebOrder_Server_Setting (woss_name, woss_server, woss_port, woss_user, woss_password, woss_databasename, woss_active) values ('web', '127.0.0.1', @p0, @p1, @p2, 'calleriawo', 1)",
                "calleria", SqlStandIn.Port, SqlStandIn.User, SqlStandIn.Password);
        }

        /// <summary>
        /// The flag row each pass receives: a one-column table whose Status starts false. The
        /// outbound test expects it to be false again once the pass returns.
        /// </summary>
        static DataRow BusyMark()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Status", typeof(bool));
            return dt.Rows.Add(false);
        }

        /// <summary>
        /// Runs the insert and scope_identity() in one batch, so the number returned is the
        /// identity that insert created. scope_identity() comes back as a decimal, hence
        /// Convert.ToInt32.
        /// </summary>
        static int Id(string sql, params object[] values)
        {
            return Convert.ToInt32(SqlStandIn.Query(sql + "; select scope_identity()", "calleria", values).Rows[0][0]);
        }

        // A server install follows its start path under mono-service: the SQL service check
        // (ServiceController throws under Mono) is logged and retried each second; SIGTERM stops it.
        [Fact]
        public void Service_starts_under_mono_service_retries_its_SQL_service_check_and_stops()
        {
            string install = NewInstall(bin: true);
            string bin = Path.Combine(install, "Bin");
            // mono-service keeps its lock file in the install folder (-l) and uses Bin as its
            // working folder (-d). UseShellExecute must be false for the environment variable
            // below to reach the child process.
            var psi = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe -l:" + Path.Combine(install, "ds.lock") + " -d:" + bin + " " + Path.Combine(bin, "Calleria.DataSyncService.exe")) { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The service's error log is a per-day file under Log, named with today's date in
            // yyyyMMdd form.
            string log = Path.Combine(install, "Log", "DataSyncErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            using (Process service = Process.Start(psi))
            {
                DateTime deadline = DateTime.Now.AddSeconds(60);
                // Polls every 200 ms, for up to 60 seconds, until ServiceStartError appears at
                // least twice in the log, meaning the failed SQL service check was logged and then
                // retried. Reaching the deadline also ends the loop, and the asserts below then
                // fail.
                while (!(File.Exists(log) && Regex.Matches(File.ReadAllText(log), "ServiceStartError").Count >= 2) && DateTime.Now < deadline)
                    Thread.Sleep(200);
                // Sends SIGTERM through kill rather than Process.Kill, which sends SIGKILL on
                // Unix, so that mono-service can run the service's OnStop. The process then has 30
                // seconds to exit.
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.True(service.WaitForExit(30000));
            }
            string text = File.ReadAllText(log);
            Assert.True(Regex.Matches(text, "ServiceStartError").Count >= 2);
            Assert.Contains("Service Stop. Log write from OnStop", text);
        }

        [Fact]
        public void An_outbound_pass_copies_new_and_changed_rows_to_the_remote_database_and_moves_the_watermark()
        {
            SqlStandIn.Execute("create table ds_item (itm_id int primary key, itm_name varchar(50), itm_price decimal(18,2), itm_ts timestamp)");
            SqlStandIn.Execute("create table ds_item (itm_id int primary key, itm_name varchar(50), itm_price decimal(18,2), itm_ts timestamp)", "calleriawo");
            // Local id 1 is missing remotely, id 2 differs in both columns, and id 3 differs only
            // by its null price. The empty name and the null check that such values travel
            // unchanged.
            SqlStandIn.Execute("insert into ds_item (itm_id, itm_name, itm_price) values (1, '', 2.5), (2, 'Cough syrup', 40), (3, 'Drops', null)");
            SqlStandIn.Execute("insert into ds_item (itm_id, itm_name, itm_price) values (2, 'Syrup', 35), (3, 'Drops', 12)", "calleriawo");
            // An outbound entry for all server types from ds_item to ds_item, with itm_ts as the
            // change marker and itm_id as the key that rows are matched on.
            int id = Id("insert into DataSync_Table_List (Dstl_Description, Dstl_SyncBound, Dstl_Server_Type, Dstl_Destination_Tablename, Dstl_Source_Query_ViewName, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname) values ('Items', 'out', 'All', 'ds_item', 'ds_item', 'itm_ts', 'itm_id')");
            SqlStandIn.Execute("insert into DataSync_Field_List (Dsfl_dstl_id, Dsfl_source_fieldname, Dsfl_destination_fieldname) values (@p0, 'itm_id', 'itm_id'), (@p0, 'itm_name', 'itm_name'), (@p0, 'itm_price', 'itm_price')", "calleria", id);
            DataRow busy = BusyMark();

            // The constructor runs the whole pass before returning, so the tables can be checked
            // right after it.
            new dataSync(busy, id, dataSync.InOutBound.outBound, dataSync.DataSyncProcess.webOrder, null, null, 100);

            DataTable remote = SqlStandIn.Query("select itm_id, itm_name, itm_price from ds_item order by itm_id", "calleriawo");
            // The remote table must now equal the local one. Row 1 is inserted with its empty name
            // kept, row 2 becomes Cough syrup/40, and row 3's price 12 becomes DBNull.
            Assert.Equal(new object[] { 1, "", 2.5m, 2, "Cough syrup", 40m, 3, "Drops", DBNull.Value }, new[] { remote.Rows[0].ItemArray, remote.Rows[1].ItemArray, remote.Rows[2].ItemArray }.SelectMany(a => a));
            // itm_ts+0 turns the binary timestamp into a number. The stored Dstl_LastTSValue must
            // equal the highest local value, and both sides are compared as strings.
            Assert.Equal(SqlStandIn.Query("select max(itm_ts+0) from ds_item").Rows[0][0].ToString(), SqlStandIn.Query("select Dstl_LastTSValue from DataSync_Table_List where Dstl_Id=@p0", "calleria", id).Rows[0][0].ToString());
            Assert.False((bool)busy["Status"]);
        }

        [Fact]
        public void A_delete_and_insert_pass_on_a_two_field_key_replaces_only_the_remote_rows_it_copies()
        {
            foreach (string db in new[] { "calleria", "calleriawo" })
                SqlStandIn.Execute("create table ds_price (prc_co int, prc_item int, prc_rate int, prc_ts timestamp, primary key (prc_co, prc_item))", db);
            SqlStandIn.Execute("insert into ds_price (prc_co, prc_item, prc_rate) values (1, 1, 10), (2, 2, 20)");
            // Only key pairs (1,1) and (2,2) exist locally. The pairs (1,2) and (2,1) each share
            // just one key field with a local row.
            SqlStandIn.Execute("insert into ds_price (prc_co, prc_item, prc_rate) values (1, 1, 9), (1, 2, 5), (2, 1, 7), (2, 2, 19)", "calleriawo");
            // The key lists both columns separated by a comma, and Dstl_Sync_DeleteAndInsert=1
            // selects the delete-then-insert mode.
            int id = Id("insert into DataSync_Table_List (Dstl_Description, Dstl_SyncBound, Dstl_Server_Type, Dstl_Destination_Tablename, Dstl_Source_Query_ViewName, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname, Dstl_Sync_DeleteAndInsert) values ('Prices', 'out', 'All', 'ds_price', 'ds_price', 'prc_ts', 'prc_co,prc_item', 1)");
            SqlStandIn.Execute("insert into DataSync_Field_List (Dsfl_dstl_id, Dsfl_source_fieldname, Dsfl_destination_fieldname) values (@p0, 'prc_co', 'prc_co'), (@p0, 'prc_item', 'prc_item'), (@p0, 'prc_rate', 'prc_rate')", "calleria", id);

            new dataSync(BusyMark(), id, dataSync.InOutBound.outBound, dataSync.DataSyncProcess.webOrder, null, null, 100);

            DataTable remote = SqlStandIn.Query("select prc_co, prc_item, prc_rate from ds_price order by prc_co, prc_item", "calleriawo");
            // (1,1) and (2,2) take the local rates 10 and 20, while (1,2) at 5 and (2,1) at 7
            // survive. The delete therefore matches on both key fields together, not on either one
            // alone.
            Assert.Equal(new[] { "1 1 10", "1 2 5", "2 1 7", "2 2 20" }, remote.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void An_inbound_pass_brings_a_remote_record_and_its_child_rows_in_under_the_next_local_number()
        {
            foreach (string db in new[] { "calleria", "calleriawo" })
                SqlStandIn.Execute("create table ds_order (ord_no int primary key, ord_party varchar(50), ord_ts timestamp); create table ds_order_line (orl_no int, orl_item varchar(50), orl_qty int)", db);
            // ds_counter holds the last local order number, 40.
            SqlStandIn.Execute("create table ds_counter (cnt_id int, cnt_value int); insert into ds_counter values (1, 40)");
            // Order 7 has two lines. The line of order 8 must not come along with it.
            SqlStandIn.Execute("insert into ds_order (ord_no, ord_party) values (7, 'Apollo'); insert into ds_order_line values (7, 'Aspirin', 3), (7, 'Syrup', 1), (8, 'Other', 9)", "calleriawo");
            // The flags switch on the max-value and child-table steps configured below.
            int id = Id("insert into DataSync_Table_List (Dstl_Description, Dstl_SyncBound, Dstl_Destination_Tablename, Dstl_Source_Query_ViewName, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname, Dstl_IB_Found_MaxValue_Setting, Dstl_IB_Found_Child_Table) values ('Orders', 'in', 'ds_order', 'ds_order', 'ord_ts', 'ord_no', 1, 1)");
            // The child entry selects remote lines with orl_no=@ord_no from the parent row being
            // copied, and its update list applies the same assignment to the copied lines.
            int child = Id("insert into DataSync_Chiled_Table_List (dsctl_dstl_id, dsctl_table_name, dsctl_where_condition, dsctl_update_field_list) values (@p0, 'ds_order_line', 'orl_no=@ord_no', 'orl_no=@ord_no')", id);
            // Rows with the dstl prefix map parent columns under the table entry (@p0). Rows with
            // the dsctl prefix map child columns under the child entry (@p1).
            SqlStandIn.Execute("insert into DataSync_Field_List (Dsfl_dstl_id, Dsfl_table_prefix, Dsfl_source_fieldname, Dsfl_destination_fieldname) values (@p0, 'dstl', 'ord_no', 'ord_no'), (@p0, 'dstl', 'ord_party', 'ord_party'), (@p1, 'dsctl', 'orl_no', 'orl_no'), (@p1, 'dsctl', 'orl_item', 'orl_item'), (@p1, 'dsctl', 'orl_qty', 'orl_qty')", "calleria", id, child);
            SqlStandIn.Execute("insert into DataSync_MaxValue_Field_Setting (dsmfs_Dstl_Id, dsmfs_LServer_Field_Name, dsmfs_LServer_GetMax_TableName, dsmfs_LServer_GetMax_FieldName, dsmfs_LServer_where_condition) values (@p0, 'ord_no', 'ds_counter', 'cnt_value', 'cnt_id=1')", "calleria", id);

            new dataSync(BusyMark(), id, dataSync.InOutBound.inBound, dataSync.DataSyncProcess.webOrder, null, null, 100);

            // Remote order 7 arrives as 41, one past the counter's 40, and keeps its party name.
            Assert.Equal("41 Apollo", string.Join(" ", SqlStandIn.Query("select ord_no, ord_party from ds_order").Rows[0].ItemArray));
            // Both of order 7's lines arrive renumbered to 41, and order 8's line stays behind.
            Assert.Equal(new[] { "41 Aspirin 3", "41 Syrup 1" }, SqlStandIn.Query("select orl_no, orl_item, orl_qty from ds_order_line order by orl_item").Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            Assert.Equal(41, SqlStandIn.Query("select cnt_value from ds_counter").Rows[0][0]);
            // For an inbound pass the watermark is the highest remote timestamp, because the
            // remote table is the source.
            Assert.Equal(SqlStandIn.Query("select max(ord_ts+0) from ds_order", "calleriawo").Rows[0][0].ToString(), SqlStandIn.Query("select Dstl_LastTSValue from DataSync_Table_List where Dstl_Id=@p0", "calleria", id).Rows[0][0].ToString());
        }

        /// <summary>A third-party API on 127.0.0.1: answers every request with reply and keeps the bodies posted to it.</summary>
        sealed class ApiStandIn : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Bodies arrive on the listener thread, so additions are made under a lock on this
            /// list. Empty bodies, such as those of GET requests, are skipped.
            /// </summary>
            public readonly List<string> Posted = new List<string>();
            public readonly string Url;

            public ApiStandIn(string reply)
            {
                // HttpListener prefixes must end with a slash, and each instance takes its own
                // port from FreePort.
                Url = "http://127.0.0.1:" + SqlStandIn.FreePort() + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves one request at a time until the listener stops. IsBackground keeps this
                // thread from holding the test process open.
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext c;
                        // Dispose closes the listener, which makes a waiting GetContext throw one
                        // of these two exceptions and ends the thread.
                        try { c = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                        using (var r = new StreamReader(c.Request.InputStream)) { string body = r.ReadToEnd(); if (body.Length > 0) lock (Posted) Posted.Add(body); }
                        // Every request gets the same UTF-8 reply, whatever its path or method.
                        byte[] b = Encoding.UTF8.GetBytes(reply);
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { listener.Close(); }
        }

        [Fact]
        public void A_GET_pass_saves_the_sales_order_of_the_API_reply()
        {
            // Leaves a single financial-year row, marked default for company 1. The saved header's
            // tran year is expected to come from it.
            SqlStandIn.Execute("delete from FinancialYear_details; insert into FinancialYear_details (fyd_tranyear, fyd_isdefault, fyd_companyid, fyd_enddate) values ('2026_2027', 1, 1, '2027-03-31')");
            int api = Id("insert into api_3Party_setting (a3s_name) values ('shop')");
            // A GET head that saves through the salesorder process. It treats orderno as the
            // unique key of a record and finds the records under the reply's orders tag.
            int head = Id("insert into api_3Party_setting_properties_head (a3sph_a3s_id, a3sph_caption, a3sph_process_type, a3sph_save_process, a3sph_save_process_name, a3sph_save_responce_data_unique_keyname, a3sph_getdata_after_tag_name) values (@p0, 'orders', 'get', 1, 'salesorder', 'orderno', 'orders')", api);
            // Header-tagged fields with group order 1 feed SalesOrderHdr, and items-tagged fields
            // with order 2 feed one SalesOrderDtl per item. The sno row has no reply key and takes
            // rowid from its query-result column instead.
            SqlStandIn.Execute("insert into api_3Party_save_process_field_list (a3spfl_a3s_id, a3spfl_a3sph_id, a3spfl_field_name, a3spfl_responce_data_details_group_tag, a3spfl_responce_data_keyname, a3spfl_get_queryresult_value, a3spfl_group_tag_order, a3spfl_save_process_tag) values "
                + "(@p0, @p1, 'weborderno', 'Header', 'orderno', '', 1, 'SalesOrderHdr'), (@p0, @p1, 'code', 'Header', 'customer', '', 1, 'SalesOrderHdr'), (@p0, @p1, 'companyid', 'Header', 'company', '', 1, 'SalesOrderHdr'), (@p0, @p1, 'billdate', 'Header', 'date', '', 1, 'SalesOrderHdr'), "
                + "(@p0, @p1, 'productcode', 'items', 'product', '', 2, 'SalesOrderDtl'), (@p0, @p1, 'qty', 'items', 'qty', '', 2, 'SalesOrderDtl'), (@p0, @p1, 'rate', 'items', 'price', '', 2, 'SalesOrderDtl'), (@p0, @p1, 'companyid', 'items', 'company', '', 2, 'SalesOrderDtl'), (@p0, @p1, 'sno', 'items', '', 'rowid', 2, 'SalesOrderDtl')", "calleria", api, head);
            // One order, W-17, with items 3 × 4 and 2 × 10. The quantities are strings, and the
            // header company is 0.
            string reply = "{\"orders\":[{\"orderno\":\"W-17\",\"customer\":5,\"company\":0,\"date\":\"14/12/2026\",\"items\":[{\"product\":7,\"qty\":\"3\",\"price\":4,\"company\":1},{\"product\":9,\"qty\":\"2\",\"price\":10,\"company\":1}]}]}";

            using (var shop = new ApiStandIn(reply))
                new ThirdPartyAPISync().GetMethodSync("json", BusyMark(), api, head, "shop", "", "orders", false, "", shop.Url + "orders", false, true, "orderno", "orders", "salesorder", false, false, "");

            DataTable saved = SqlStandIn.Query("select soh_customercode, soh_companyid, soh_tranyear, soh_netamount, sod_product_code, sod_qty from salesorder_header join salesorder_detail on sod_seqno = soh_seqno where soh_weborderno = 'W-17' order by sod_sno");
            // Each joined row repeats the header: customer 5, company 1 (not the reply header's
            // 0), the default year, and net 32 = 3 × 4 + 2 × 10. The lines follow reply order:
            // product 7 with qty 3, then product 9 with qty 2.
            Assert.Equal(new object[] { 5, 1, "2026_2027", 32m, 7, 3m, 5, 1, "2026_2027", 32m, 9, 2m }, saved.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        [Fact]
        public void A_POST_pass_posts_the_new_rows_as_JSON_pages_and_moves_the_watermark()
        {
            // Timestamps follow insert order, so ordering by stk_ts sends rows 1, 2 and 3 in turn.
            SqlStandIn.Execute("create table ds_stock (stk_id int, stk_name varchar(50), stk_qty int, stk_ts timestamp); insert into ds_stock (stk_id, stk_name, stk_qty) values (1, 'Aspirin', 30), (2, 'Syrup', 4), (3, 'Balm', 12)");
            int api = Id("insert into api_3Party_setting (a3s_name, a3s_max_record_count_to_post) values ('pharmacy', 2)");
            // A post head reading ds_stock, with stk_ts as its change marker. A reply of ok counts
            // as success.
            int head = Id("insert into api_3Party_setting_properties_head (a3sph_a3s_id, a3sph_caption, a3sph_process_type, a3sph_source_viewname, a3sph_source_timestamp_fieldname, a3sph_success_response_data) values (@p0, 'stock', 'post', 'ds_stock', 'stk_ts', 'ok')", api);
            SqlStandIn.Execute("insert into api_3Party_setting_properties_list (a3spl_a3s_id, a3spl_a3sph_id, a3spl_keyname, a3spl_source_fieldname_inview) values (@p0, @p1, 'id', 'stk_id'), (@p0, @p1, 'name', 'stk_name'), (@p0, @p1, 'qty', 'stk_qty')", "calleria", api, head);
            // the select the service builds for an incremental post of a table source
            string select = ThirdPartyAPISync.getFieldCollection(api, head) + ",stk_ts+0 as timestampvalue from ds_stock where (stk_ts+0) >0 order by (stk_ts+0)";

            using (var pharmacy = new ApiStandIn("ok"))
            {
                // Posts two rows per page and returns only after all pages are sent.
                // getRequestDataWithCustomValue supplies the request layout.
                new ThirdPartyAPISync().PostMethodSync(BusyMark(), api, head, "pharmacy", "stock", false, "", pharmacy.Url + "stock", select, ThirdPartyAPISync.getRequestDataWithCustomValue(api, head, true), "", 2, false, false, "ok", false, "", null, null, false);

                // Three rows at two per page give two bodies. Each body is a JSON array of
                // objects: rows 1 and 2 first, then row 3.
                Assert.Equal(new[] { "1 Aspirin 30,2 Syrup 4", "3 Balm 12" }, pharmacy.Posted.Select(p => string.Join(",", JArray.Parse(p).Select(o => o["id"] + " " + o["name"] + " " + o["qty"]))));
            }
            // Because every reply matched the success text, a3sph_last_timestamp_value now holds
            // the highest stk_ts.
            Assert.Equal(SqlStandIn.Query("select max(stk_ts+0) from ds_stock").Rows[0][0].ToString(), SqlStandIn.Query("select a3sph_last_timestamp_value from api_3Party_setting_properties_head where a3sph_id=@p0", "calleria", head).Rows[0][0].ToString());
        }
    }
}
