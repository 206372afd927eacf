/*
 * Writes sales orders and app receipts through SqlClient; each public method opens its own
 * connection, and each write runs in one SqlTransaction that commits only after its last
 * statement, so an exception leaves the tables unchanged. For orders the instance keeps state:
 * savedHeader ties later calls to the header object whose first row was written, and lineValues
 * with orderTotal hold CalculateTotal's results for SaveTransaction, so the calls go
 * SaveCurrentRow for each line, then CalculateTotal, then SaveTransaction. Key and Command build
 * every statement from named parameters. New order, bill and receipt numbers are the current
 * maximum plus one, read inside the transaction that uses them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;

namespace GarreDor.Common
{
    /// <summary>
    /// Saves sales orders (salesorder_header, salesorder_detail) and app receipts (mob_appreceipt).
    /// An order is saved row by row with SaveCurrentRow: its first row creates the header, marked as still
    /// being saved (soh_billmode=1). CalculateTotal works out the amounts and SaveTransaction completes the
    /// order with its bill number. One SaveData saves one order.
    /// </summary>
    public class SaveData
    {
        /// <summary>
        /// Only recallOldTransactionForEdit lets SaveCurrentRow reuse a Seqno the header already
        /// has; with forceFreshSaving the header always gets the next free number.
        /// </summary>
        public enum formRefreshType
        {
            recallOldTransactionForEdit = 0,
            forceFreshSaving = 1
        }

        private formRefreshType refreshType;
        /// <summary>
        /// The header object whose first row this instance wrote. It is compared by reference, so
        /// another object with the same values counts as unsaved and makes SaveCurrentRow write a
        /// new header.
        /// </summary>
        private TransactionHeaderData savedHeader;
        /// <summary>
        /// Tax percents from tax_master by tax code, kept for the life of the instance and never
        /// cleared; a code with no usable row is kept as 0.
        /// </summary>
        private Dictionary<int, decimal> taxPercents = new Dictionary<int, decimal>();
        /// <summary>
        /// CalculateTotal's results per line as { taxPercent, taxAmount, amount }, keyed by the row
        /// object itself, so SaveTransaction must be given the same row objects.
        /// </summary>
        private Dictionary<TransactionData, decimal[]> lineValues = new Dictionary<TransactionData, decimal[]>();
        /// <summary>
        /// Sum of the line amounts of the last CalculateTotal; 0 until it runs.
        /// </summary>
        private decimal orderTotal;

        /// <summary>
        /// The int is cast without a check: 0 recalls, and any other value behaves as
        /// forceFreshSaving because only recallOldTransactionForEdit is tested.
        /// </summary>
        public SaveData(int refreshType) : this((formRefreshType)refreshType)
        {
        }

        /// <summary>
        /// With recallOldTransactionForEdit, an order whose header already carries a Seqno is saved again
        /// under that number: the unfinished order of that number is replaced.
        /// </summary>
        public SaveData(formRefreshType refreshType)
        {
            this.refreshType = refreshType;
        }

        /// <summary>
        /// Writes one order line. The first line of the header also writes the header and sets header.Seqno
        /// (createHeader false refuses that). replaceRow first removes a saved line of the same Sno.
        /// </summary>
        public void SaveCurrentRow(int module, TransactionHeaderData header, TransactionData row, bool createHeader, bool replaceRow)
        {
            // A wrong module throws ArgumentException before any connection is opened.
            CheckModule(module, ApplicationModule.OrderModule);
            // Worked on locally; header.Seqno changes only after the commit, so a failed call
            // leaves the header with its old number.
            long seqno = header.Seqno;
            // Disposing the transaction without Commit rolls it back, so an exception anywhere
            // below undoes the header and the line together.
            using (SqlConnection con = DatabaseUtil.OpenConnection())
            using (SqlTransaction tr = con.BeginTransaction())
            {
                // Only the first row of a header, or a different header object, writes a header;
                // later rows of the same header go straight to the line insert.
                if (savedHeader != header)
                {
                    if (!createHeader)
                    {
                        throw new InvalidOperationException("The sales order header is not saved.");
                    }
                    // Company and year must be set before Key puts them into the statements below.
                    ApplyDefaults(header);
                    // A recalled number is reused only while no other order holds it: a completed order, or
                    // one still being saved for another customer.
                    if (refreshType == formRefreshType.recallOldTransactionForEdit && seqno > 0
                        && Convert.ToInt32(Command(con, tr, "select count(*) from salesorder_header where soh_seqno=@seqno and soh_companyid=@companyid and soh_tranyear=@tranyear and not (soh_billmode=1 and soh_customercode=@customercode)",
                            Key(header, seqno, "@customercode", header.Code)).ExecuteScalar()) == 0)
                    {
                        // A count of zero means any header under this number is unfinished and
                        // belongs to the same customer, so its lines and header are removed and
                        // written anew. This delete has no billmode test; the count check above is
                        // what limits it to that unfinished order.
                        Command(con, tr, "delete from salesorder_detail where sod_seqno=@seqno and sod_companyid=@companyid and sod_tranyear=@tranyear", Key(header, seqno)).ExecuteNonQuery();
                        Command(con, tr, "delete from salesorder_header where soh_seqno=@seqno and soh_companyid=@companyid and soh_tranyear=@tranyear and soh_billmode=1", Key(header, seqno)).ExecuteNonQuery();
                    }
                    else
                    {
                        // Also taken when a recalled number is held by another order. Example:
                        // with orders 1 to 41 in this company and year the new one gets 42; with
                        // none, coalesce gives 0 + 1 = 1.
                        seqno = Convert.ToInt64(Command(con, tr, "select coalesce(max(soh_seqno), 0) + 1 from salesorder_header where soh_companyid=@companyid and soh_tranyear=@tranyear",
                            "@companyid", header.CompanyCode, "@tranyear", header.TranYear).ExecuteScalar());
                    }
                    // The header starts with bill number 0, amount 0 and billmode 1;
                    // SaveTransaction fills these in. A webOrderDate of DateTime.MinValue is sent
                    // as NULL because SqlDateTime cannot hold dates that early, and a BillDate
                    // that ToDate cannot parse throws and rolls back.
                    Command(con, tr, "insert into salesorder_header (soh_seqno, soh_companyid, soh_tranyear, soh_billno, soh_billdate, soh_customercode, soh_name, soh_remarks, soh_visittype, soh_userid, soh_generatedby, " +
                        "soh_weborderno, soh_weborderdate, soh_weborder_api_id, soh_latitude, soh_longitude, soh_order_location, soh_amount, soh_billmode) " +
                        "values (@seqno, @companyid, @tranyear, 0, @billdate, @customercode, @name, @remarks, @visittype, @usercode, @generatedby, " +
                        "@weborderno, @weborderdate, @weborderapiid, @latitude, @longitude, @orderlocation, 0, 1)",
                        Key(header, seqno, "@billdate", ToDate(header.BillDate), "@customercode", header.Code, "@name", header.Name, "@remarks", header.Remarks, "@visittype", header.DrName,
                            "@usercode", header.UserCode, "@generatedby", header.GeneratedBy, "@weborderno", header.Weborderno,
                            "@weborderdate", header.webOrderDate == DateTime.MinValue ? SqlDateTime.Null : (SqlDateTime)header.webOrderDate,
                            "@weborderapiid", header.WeborderAPIId, "@latitude", header.StrLatitude, "@longitude", header.StrLongitude,
                            "@orderlocation", header.StrOrderLocation)).ExecuteNonQuery();
                }
                // An edited line replaces its saved copy only through this delete; without
                // replaceRow the row is inserted without looking for an earlier one.
                if (replaceRow)
                {
                    Command(con, tr, "delete from salesorder_detail where sod_seqno=@seqno and sod_companyid=@companyid and sod_tranyear=@tranyear and sod_sno=@sno",
                        Key(header, seqno, "@sno", row.Sno)).ExecuteNonQuery();
                }
                // Tax percent, tax amount and amount start at 0 and are written later by
                // SaveTransaction from CalculateTotal's results; Qty and Free arrive as text and
                // pass through ToDecimal.
                Command(con, tr, "insert into salesorder_detail (sod_seqno, sod_companyid, sod_tranyear, sod_sno, sod_prod_code, sod_qty, sod_free, sod_rate, sod_srate, sod_prate, sod_mrp, " +
                    "sod_baseunit, sod_taxcode, sod_taxpercent, sod_taxamount, sod_amount) " +
                    "values (@seqno, @companyid, @tranyear, @sno, @prodcode, @qty, @free, @rate, @srate, @prate, @mrp, @baseunit, @taxcode, 0, 0, 0)",
                    Key(header, seqno, "@sno", row.Sno, "@prodcode", row.ProductCode, "@qty", ToDecimal(row.Qty), "@free", ToDecimal(row.Free),
                        "@rate", row.Rate, "@srate", row.SRate, "@prate", row.PRate, "@mrp", row.MRPRate, "@baseunit", row.BaseUnit,
                        "@taxcode", row.TaxCode)).ExecuteNonQuery();
                tr.Commit();
            }
            header.Seqno = seqno;
            // Set only after a successful commit, so a failed first row makes the next call try to
            // create the header again.
            savedHeader = header;
        }

        /// <summary>
        /// Works out each line's amount (quantity x Rate; free quantity is not charged) and the order total.
        /// applyTax adds the tax percent of the line's TaxCode (from tax_master), or with rateIncludesTax takes
        /// it out of the amount; roundAmounts rounds to 2 places. SaveTransaction writes the results.
        /// </summary>
        public void CalculateTotal(int module, TransactionHeaderData header, ObservableCollection<TransactionData> items, bool applyTax, bool roundAmounts, bool rateIncludesTax)
        {
            CheckModule(module, ApplicationModule.OrderModule);
            // Results of an earlier call are dropped, so lineValues and orderTotal describe only
            // these items.
            lineValues.Clear();
            orderTotal = 0;
            // Only reads happen here, so no transaction is opened and Command gets a null one.
            using (SqlConnection con = DatabaseUtil.OpenConnection())
            {
                foreach (TransactionData row in items)
                {
                    decimal taxPercent = 0;
                    // With applyTax false the && stops before the lookup and taxPercent stays 0; a
                    // cached code sets taxPercent through the out parameter without a query.
                    if (applyTax && !taxPercents.TryGetValue(row.TaxCode, out taxPercent))
                    {
                        object value = Command(con, null, "select tax_percent from tax_master where tax_code=@taxcode", "@taxcode", row.TaxCode).ExecuteScalar();
                        // No tax_master row, or a NULL percent, counts as 0 and is cached like any
                        // other value.
                        taxPercent = value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
                        taxPercents[row.TaxCode] = taxPercent;
                    }
                    // Free is not part of the amount. Example: Qty "10" at Rate 11.8 gives 118.
                    decimal amount = ToDecimal(row.Qty) * row.Rate;
                    // Tax taken out of an inclusive amount: 118 at 18% gives 118 - 118*100/118 =
                    // 18, and the amount stays 118. Tax added to an exclusive amount: 100 at 18%
                    // gives 18, and the amount becomes 118.
                    decimal taxAmount = rateIncludesTax ? amount - amount * 100 / (100 + taxPercent) : amount * taxPercent / 100;
                    if (!rateIncludesTax)
                    {
                        amount = amount + taxAmount;
                    }
                    // Rounding comes after tax is added; Math.Round without a mode rounds halves
                    // to even, so 2.125 becomes 2.12.
                    if (roundAmounts)
                    {
                        taxAmount = Math.Round(taxAmount, 2);
                        amount = Math.Round(amount, 2);
                    }
                    lineValues[row] = new decimal[] { taxPercent, taxAmount, amount };
                    // With roundAmounts the total is the sum of already rounded line amounts.
                    orderTotal += amount;
                }
            }
        }

        /// <summary>
        /// Writes the calculated amounts and the total. completeBill gives the order the next bill number of
        /// its company and year, sets header.Billno and clears soh_billmode. False when there is nothing to
        /// save; a database failure throws and leaves the order as it was.
        /// </summary>
        public bool SaveTransaction(int module, TransactionHeaderData header, ObservableCollection<TransactionData> items, bool completeBill)
        {
            CheckModule(module, ApplicationModule.OrderModule);
            // Checked before any database work: the header must be the very object SaveCurrentRow
            // saved through this instance, its Seqno must be set, and there must be lines.
            if (header.Seqno <= 0 || savedHeader != header || items == null || items.Count == 0)
            {
                return false;
            }
            // Stays 0 when the bill isn't completed, and header.Billno is then set to 0.
            long billno = 0;
            using (SqlConnection con = DatabaseUtil.OpenConnection())
            using (SqlTransaction tr = con.BeginTransaction())
            {
                foreach (TransactionData row in items)
                {
                    // A row that CalculateTotal did not see throws KeyNotFoundException here,
                    // rolling back the whole save.
                    decimal[] values = lineValues[row];
                    // Matched by Sno; a line never saved by SaveCurrentRow matches nothing and is
                    // passed over without error.
                    Command(con, tr, "update salesorder_detail set sod_taxpercent=@taxpercent, sod_taxamount=@taxamount, sod_amount=@amount " +
                        "where sod_seqno=@seqno and sod_companyid=@companyid and sod_tranyear=@tranyear and sod_sno=@sno",
                        Key(header, header.Seqno, "@taxpercent", values[0], "@taxamount", values[1], "@amount", values[2], "@sno", row.Sno)).ExecuteNonQuery();
                }
                if (completeBill)
                {
                    // Read in the same transaction as the update. Example: highest bill 120 gives
                    // 121; no bills yet gives 1.
                    billno = Convert.ToInt64(Command(con, tr, "select coalesce(max(soh_billno), 0) + 1 from salesorder_header where soh_companyid=@companyid and soh_tranyear=@tranyear",
                        "@companyid", header.CompanyCode, "@tranyear", header.TranYear).ExecuteScalar());
                }
                // The billmode=1 condition lets only an unfinished order change; without
                // completeBill the order keeps billmode 1 and bill number 0 and can be saved
                // again.
                int updated = Command(con, tr, "update salesorder_header set soh_amount=@amount, soh_billno=@billno, soh_billmode=@billmode " +
                    "where soh_seqno=@seqno and soh_companyid=@companyid and soh_tranyear=@tranyear and soh_billmode=1",
                    Key(header, header.Seqno, "@amount", orderTotal, "@billno", billno, "@billmode", completeBill ? 0 : 1)).ExecuteNonQuery();
                // No match means the order is already completed or no longer there; throwing also
                // rolls back the line updates made above.
                if (updated == 0)
                {
                    throw new InvalidOperationException("Sales order " + header.Seqno + " of company " + header.CompanyCode + " is not open for saving.");
                }
                tr.Commit();
            }
            // Set after the commit, so it only ever holds a stored bill number.
            header.Billno = billno;
            return true;
        }

        /// <summary>
        /// Records an app receipt in mob_appreceipt under the next receipt number of its company and year
        /// (set as header.Billno), with status receiptStatus. checkDuplicate refuses a receipt whose
        /// TranRemarks (its bills) is already recorded. adjustOutstanding lowers the balance of each bill of the
        /// header's company in the "adjustedbillinfo" table by its AdjustAmount; a bill that isn't
        /// outstanding fails the whole receipt.
        /// </summary>
        public bool SaveTransaction(int module, TransactionHeaderData header, ObservableCollection<TransactionData> items, List<KeyValuePair> additionalData,
            int receiptStatus, bool adjustOutstanding, bool checkDuplicate)
        {
            // This check throws before ApplyDefaults changes the caller's header.
            CheckModule(module, ApplicationModule.ReceiptModule);
            ApplyDefaults(header);
            // Null when there is no additionalData or no entry keyed "adjustedbillinfo"; its Value
            // must be a DataTable with CompanyCode, AdjustAmount, BillSeqno and BillType columns.
            KeyValuePair billInfo = additionalData == null ? null : additionalData.Find(p => p.Key == "adjustedbillinfo");
            long receiptno;
            using (SqlConnection con = DatabaseUtil.OpenConnection())
            using (SqlTransaction tr = con.BeginTransaction())
            {
                // The duplicate check matches map_refno across every company and year, not only
                // the header's.
                if (checkDuplicate && Convert.ToInt32(Command(con, tr, "select count(*) from mob_appreceipt where map_refno=@refno", "@refno", header.TranRemarks).ExecuteScalar()) > 0)
                {
                    throw new InvalidOperationException("Already received for the details \"" + header.TranRemarks + "\"");
                }
                // Next receipt number of the company and year, counted as for orders: highest 57
                // gives 58, none gives 1.
                receiptno = Convert.ToInt64(Command(con, tr, "select coalesce(max(map_rno), 0) + 1 from mob_appreceipt where map_companyid=@companyid and map_tranyear=@tranyear",
                    "@companyid", header.CompanyCode, "@tranyear", header.TranYear).ExecuteScalar());
                // A null ChequeNo or BankName is stored as an empty string; ChequeDate goes
                // through ToDate like BillDate, so it must be in one of its forms, and CashAmount
                // and InvNo are converted from text.
                Command(con, tr, "insert into mob_appreceipt (map_rno, map_companyid, map_tranyear, map_date, map_cus_code, map_userid, map_amount, map_paytype, map_importno, " +
                    "map_chequeno, map_chequedate, map_bankname, map_refno, map_remarks, map_rowno, map_source, map_status) " +
                    "values (@rno, @companyid, @tranyear, @date, @custcode, @userid, @amount, @paytype, @importno, " +
                    "@chequeno, @chequedate, @bankname, @refno, @remarks, @rowno, @source, @status)",
                    "@rno", receiptno, "@companyid", header.CompanyCode, "@tranyear", header.TranYear, "@date", ToDate(header.BillDate),
                    "@custcode", header.Code, "@userid", header.ModifyUserid, "@amount", ToDecimal(header.CashAmount), "@paytype", header.PurBilltypeCode,
                    "@importno", header.PurImportNo, "@chequeno", header.ChequeNo ?? "", "@chequedate", ToDate(header.ChequeDate), "@bankname", header.BankName ?? "",
                    "@refno", header.TranRemarks, "@remarks", header.Remarks, "@rowno", CommonUtil.ConvertToInt(header.InvNo), "@source", header.OrderNo,
                    "@status", receiptStatus).ExecuteNonQuery();
                if (adjustOutstanding && billInfo != null)
                {
                    // DataTable.Select keeps only rows of the header's company; bills of other
                    // companies in the table are left untouched.
                    foreach (DataRow bill in ((DataTable)billInfo.Value).Select("CompanyCode=" + header.CompanyCode))
                    {
                        // The bill is found by company, sequence number and trimmed bill type, and
                        // its balance is lowered by AdjustAmount.
                        int updated = Command(con, tr, "update outstanding_detail set osd_balance=osd_balance-@adjustamount " +
                            "where osd_companycode=@companyid and osd_seqno=@seqno and osd_vouchertype=@billtype",
                            "@adjustamount", Convert.ToDecimal(bill["AdjustAmount"]), "@companyid", header.CompanyCode,
                            "@seqno", Convert.ToInt64(bill["BillSeqno"]), "@billtype", bill["BillType"].ToString().Trim()).ExecuteNonQuery();
                        // Throwing here also undoes the receipt insert and the balances already
                        // lowered for earlier bills.
                        if (updated == 0)
                        {
                            throw new InvalidOperationException("Bill " + bill["BillType"].ToString().Trim() + " " + bill["BillSeqno"] + " of company " + header.CompanyCode + " is not outstanding.");
                        }
                    }
                }
                tr.Commit();
            }
            header.Billno = receiptno;
            return true;
        }

        /// <summary>
        /// Compares the caller's int with the enum's value; every public save method calls it
        /// first.
        /// </summary>
        private static void CheckModule(int module, ApplicationModule expected)
        {
            if (module != (int)expected)
            {
                throw new ArgumentException("Module " + module + " is not saved here; expected " + expected + ".", "module");
            }
        }

        /// <summary>
        /// Changes the caller's header: a CompanyCode of 0 or an empty TranYear, the values
        /// ClearData sets, are replaced by the GlobalVariables defaults.
        /// </summary>
        private static void ApplyDefaults(TransactionHeaderData header)
        {
            if (header.CompanyCode == 0)
            {
                header.CompanyCode = GlobalVariables.companyCode;
            }
            if (string.IsNullOrEmpty(header.TranYear))
            {
                header.TranYear = GlobalVariables.TranYear;
            }
        }

        private static object[] Key(TransactionHeaderData header, long seqno, params object[] nameValues)
        {
            object[] all = new object[nameValues.Length + 6];
            all[0] = "@seqno"; all[1] = seqno;
            all[2] = "@companyid"; all[3] = header.CompanyCode;
            all[4] = "@tranyear"; all[5] = header.TranYear;
            nameValues.CopyTo(all, 6);
            return all;
        }

        /// <summary>
        /// nameValues alternates parameter name and value; tr may be null for reads.
        /// </summary>
        private static SqlCommand Command(SqlConnection con, SqlTransaction tr, string sql, params object[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql, con, tr);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                // A null value is sent as DBNull.Value, since a parameter given a plain null has
                // no value and SqlClient will not run the command.
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private static decimal ToDecimal(string value)
        {
            // The text goes through CommonUtil.ConvertTodouble to a double and then to a decimal.
            return Convert.ToDecimal(CommonUtil.ConvertTodouble(value));
        }

        // Dates come as dd/MM/yyyy; a culture with another separator gives dd.MM.yyyy or dd-MM-yyyy.
        private static DateTime ToDate(string value)
        {
            // d and M accept one or two digits and the year four; the invariant culture keeps the
            // separators literal, surrounding spaces are trimmed, and any other text throws
            // FormatException.
            return DateTime.ParseExact(value.Trim(), new string[] { "d/M/yyyy", "d.M.yyyy", "d-M-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
