using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GarreDor.Common;

namespace GarreDor.Common
{
    /// <summary>The modes an entry screen is opened in (ExtGrid.OperationMode).</summary>
    public enum OperationType { Add = 1, Addition = Add, Modify = 2, Delete = 3, View = 4, Template = 5, Reply = 6, Recent = 7, UpdatePRate = 8 }

    public class ValidateFuncions
    {
        /// <summary>An expiry typed as MM/yy or MM/yyyy as the dd/MM/yyyy date of the first of that month; other text unchanged.</summary>
        public string ChangeDateFormat(string date)
        {
            DateTime d;
            if (DateTime.TryParseExact(date, new[] { "MM/yy", "M/yy", "MM/yyyy", "M/yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return d.ToString("dd/MM/yyyy");
            }
            return date;
        }
    }

    /// <summary>The accounts side of a bill being edited.</summary>
    public class SaveAccountsData
    {
        private readonly int tranId;

        public SaveAccountsData(int tranId)
        {
            this.tranId = tranId;
        }

        /// <summary>
        /// True when no receipt has been adjusted against the bill, so its lines may change. No
        /// receipts are adjusted against bills in this build, so only a billed sales order blocks.
        /// </summary>
        public bool CheckAccountAdjustStatus(TransactionHeaderData header, int tranId)
        {
            return !new SaveData(0).ChkBillMode(header.Seqno, tranId);
        }
    }
}

namespace TransactionsModel
{
    /// <summary>The transaction ids the entry grid checks by name.</summary>
    public static class TransactionType
    {
        public const int SALES = 1, Purchase = 2, Counter = 7, CreditNote = 9, PurReturn = 12, SalesOrder = 13, PurchaseOrder = 14,
            GoodsReceived = 15, GoodsIssued = 16, SalesAuthenticate = 18, StockInward = 20, StockOutward = 21, GST_PURCHASE = 23,
            Receiveables = 25, ExpensesPurchase = 27, PurReturnAuth = 29, GST = 30;
    }

    public enum RowCurrentMode { Normal = 0, Add = 1, Edit = 2, Delete = 3, Navigate = 4 }

    public static class GlobalEnum
    {
        public enum TransactionMode { Add = 1, Edit = 2 }
    }

    /// <summary>The screen names of the transactions, for messages.</summary>
    public static class TransactionScreen
    {
        public static readonly Captions ScreenCaption = new Captions();

        public class Captions
        {
            private static readonly Dictionary<int, string> names = new Dictionary<int, string>
            {
                { TransactionType.SALES, "Sales" }, { TransactionType.Purchase, "Purchase" }, { TransactionType.Counter, "Counter Sales" },
                { TransactionType.CreditNote, "Sales Return" }, { TransactionType.PurReturn, "Purchase Return" }, { TransactionType.SalesOrder, "Sales Order" },
                { TransactionType.PurchaseOrder, "Purchase Order" }, { TransactionType.GoodsReceived, "Goods Received" }, { TransactionType.GoodsIssued, "Goods Issued" },
                { TransactionType.SalesAuthenticate, "Multi Company Sales" }, { TransactionType.GST_PURCHASE, "GST Purchase" }
            };

            public string this[int tranId]
            {
                get { string name; return names.TryGetValue(tranId, out name) ? name : "Transaction " + tranId; }
            }
        }
    }
}

namespace Calleria.Tools
{
    /// <summary>
    /// Stand-in for the weighing scale device (no scale on this machine): the weight the scale would
    /// send is read from WeighingScale.txt in the install folder; 0 when there is none.
    /// </summary>
    public static class CommonFunction
    {
        public static decimal WeighingScaleGetValue(bool reOpen)
        {
            string file = Path.Combine(GlobalVariables.installpath ?? "", "WeighingScale.txt");
            return File.Exists(file) ? CommonUtil.ConvertToDecimal(File.ReadAllText(file).Trim()) : 0;
        }
    }
}
