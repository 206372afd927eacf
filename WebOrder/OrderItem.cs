/*
 * Reads the lines of one sales order, with product name, offer and billed quantities, into a
 * DataSet through SQLConnection.
 */
using System.Data;
using System.Data.SqlClient;

/// <summary>The lines of one sales order, with what has been billed of each.</summary>
public class OrderItem
{
    /// <summary>orderKey is "seqno;tranyear;companyid"; the DataSet's first table holds the order's lines in serial order.</summary>
    public DataSet getList(string orderKey, string connectionString)
    {
        // Split always gives at least one part; a missing or unparsable part leaves seqno or
        // companyid 0 and the year empty, which matches no lines and gives an empty table rather
        // than an error.
        string[] key = (orderKey ?? "").Split(';');
        long seqno = 0;
        int companyid = 0;
        long.TryParse(key[0], out seqno);
        if (key.Length > 2)
            int.TryParse(key[2], out companyid);

        DataSet ds = new DataSet();
        SqlConnection con = SQLConnection.open(connectionString);
        try
        {
            // The left join keeps a line whose product has no product_master row, with null name
            // and offer; the column aliases are the member names of OrderItemList.
            SqlCommand cmd = new SqlCommand(
                "select sod.sod_sno as Row_Number, sod.sod_prod_code as Product_Code, prod.prod_name as Product_Name, " +
                "sod.sod_qty as Quantity, sod.sod_billed_qty as billed_qty, sod.sod_billed_free as billed_free_qty, " +
                "sod.sod_rate as Price, sod.sod_mrp as MRP, prod.prod_offer as Offer, sod.sod_taxpercent as Tax, sod.sod_amount as total " +
                "from salesorder_detail as sod with(nolock) left join product_master as prod with(nolock) on prod.prod_code=sod.sod_prod_code " +
                "where sod.sod_seqno=@seqno and sod.sod_tranyear=@tranyear and sod.sod_companyid=@companyid order by sod.sod_sno", con);
            cmd.Parameters.AddWithValue("@seqno", seqno);
            cmd.Parameters.AddWithValue("@tranyear", key.Length > 1 ? key[1] : "");
            cmd.Parameters.AddWithValue("@companyid", companyid);
            using (SqlDataAdapter ad = new SqlDataAdapter(cmd))
                ad.Fill(ds);
        }
        finally
        {
            // Closed in finally, so the connection is released when the query throws too.
            SQLConnection.close(con);
        }
        return ds;
    }
}
