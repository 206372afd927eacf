using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs the site's SQL on the WebOrder database (WebConfigINI section WebOrderConnection), one
/// connection per call.
/// </summary>
public static class QueryExecuteObject
{
    private static string connectionString
    {
        get { return WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection); }
    }

    /// <summary>The first result set of the statement.</summary>
    public static DataTable dataTable(string sql)
    {
        DataTable dt = new DataTable();
        SqlConnection con = SQLConnection.open(connectionString);
        try
        {
            using (SqlDataAdapter ad = new SqlDataAdapter(sql, con))
                ad.Fill(dt);
        }
        finally
        {
            SQLConnection.close(con);
        }
        return dt;
    }

    /// <summary>The first column of the first row; null when there is no row (or its value is NULL).</summary>
    public static object ExecuteScalar(string sql)
    {
        object value;
        SqlConnection con = SQLConnection.open(connectionString);
        try
        {
            using (SqlCommand cmd = new SqlCommand(sql, con))
                value = cmd.ExecuteScalar();
        }
        finally
        {
            SQLConnection.close(con);
        }
        return value == DBNull.Value ? null : value;
    }

    public static void ExecuteQuery(string sql)
    {
        SqlConnection con = SQLConnection.open(connectionString);
        try
        {
            using (SqlCommand cmd = new SqlCommand(sql, con))
                cmd.ExecuteNonQuery();
        }
        finally
        {
            SQLConnection.close(con);
        }
    }

    /// <summary>Runs the statements in order in one transaction: all are committed, or on a failure all are rolled back and the error rethrown.</summary>
    public static void BeginCommit(List<string> sqlList)
    {
        SqlConnection con = SQLConnection.open(connectionString);
        try
        {
            SqlTransaction tran = con.BeginTransaction();
            try
            {
                foreach (string sql in sqlList)
                {
                    using (SqlCommand cmd = new SqlCommand(sql, con, tran))
                        cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch
            {
                tran.Rollback();
                throw;
            }
        }
        finally
        {
            SQLConnection.close(con);
        }
    }
}

/// <summary>Opens and closes the SqlClient connections the site's own SQL uses.</summary>
public static class SQLConnection
{
    public static SqlConnection open(string connectionString)
    {
        SqlConnection con = new SqlConnection(connectionString);
        con.Open();
        return con;
    }

    public static void close(SqlConnection con)
    {
        if (con != null)
            con.Dispose();
    }
}
