/*
 * Plain data holders that SaveData reads and updates: TransactionHeaderData carries an order
 * header or a receipt, and TransactionData one order line, with quantities as text and prices as
 * decimals.
 */
using System;

namespace GarreDor.Common
{
    /// <summary>
    /// The header of a sales order or a receipt as SaveData saves it. Seqno and Billno are set by SaveData.
    /// </summary>
    public class TransactionHeaderData
    {
        /// <summary>
        /// 0 until SaveData saves the first row; SaveTransaction refuses a header whose Seqno is 0
        /// or below.
        /// </summary>
        public long Seqno { get; set; }
        public long Billno { get; set; }
        /// <summary>
        /// 0 here, like an empty TranYear, makes SaveData fill in the GlobalVariables default.
        /// </summary>
        public int CompanyCode { get; set; }
        public string TranYear { get; set; }
        public string BillDate { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public string DrName { get; set; }
        public string Remarks { get; set; }
        public string TranRemarks { get; set; }
        public int UserCode { get; set; }
        public int ModifyUserid { get; set; }
        public string GeneratedBy { get; set; }
        public string StrLatitude { get; set; }
        public string StrLongitude { get; set; }
        public string StrOrderLocation { get; set; }
        public string Weborderno { get; set; }
        /// <summary>
        /// DateTime.MinValue, the cleared value, is stored as NULL.
        /// </summary>
        public DateTime webOrderDate { get; set; }
        public int WeborderAPIId { get; set; }
        /// <summary>
        /// Text, turned into a decimal by SaveData.ToDecimal.
        /// </summary>
        public string CashAmount { get; set; }
        public int PurBilltypeCode { get; set; }
        public int PurImportNo { get; set; }
        public string ChequeNo { get; set; }
        public string ChequeDate { get; set; }
        public string BankName { get; set; }
        public string InvNo { get; set; }
        public string OrderNo { get; set; }

        public TransactionHeaderData()
        {
            ClearData();
        }

        /// <summary>
        /// Resets every field to the value SaveData treats as unset; the constructor calls it so no
        /// string starts as null.
        /// </summary>
        public void ClearData()
        {
            Seqno = 0;
            Billno = 0;
            CompanyCode = 0;
            TranYear = "";
            BillDate = "";
            Code = 0;
            Name = "";
            DrName = "";
            Remarks = "";
            TranRemarks = "";
            UserCode = 0;
            ModifyUserid = 0;
            GeneratedBy = "";
            StrLatitude = "";
            StrLongitude = "";
            StrOrderLocation = "";
            Weborderno = "";
            webOrderDate = DateTime.MinValue;
            WeborderAPIId = 0;
            CashAmount = "";
            PurBilltypeCode = 0;
            PurImportNo = 0;
            ChequeNo = "";
            ChequeDate = "";
            BankName = "";
            InvNo = "";
            OrderNo = "";
        }
    }

    /// <summary>
    /// One line of a sales order.
    /// </summary>
    public class TransactionData
    {
        /// <summary>
        /// Identifies the line within its order: replaceRow deletes by it and SaveTransaction
        /// updates by it.
        /// </summary>
        public int Sno { get; set; }
        public int RowSerial { get; set; }
        public int ProductCode { get; set; }
        /// <summary>
        /// Quantities are text; only Qty is charged in CalculateTotal, while Free is stored but not
        /// priced.
        /// </summary>
        public string Qty { get; set; } = "";
        public string Free { get; set; } = "";
        public decimal PRate { get; set; }
        public decimal Rate { get; set; }
        public decimal SRate { get; set; }
        public decimal MRPRate { get; set; }
        public int BaseUnit { get; set; }
        /// <summary>
        /// Looked up in tax_master when CalculateTotal applies tax.
        /// </summary>
        public int TaxCode { get; set; }
    }
}
