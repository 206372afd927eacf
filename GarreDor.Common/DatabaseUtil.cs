using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GarreDor.Common
{
    /// <summary>
    /// Runs SQL on GlobalVariables.SqlConnectionString, one connection per call.
    /// </summary>
    public class DatabaseUtil
    {
        internal static SqlConnection OpenConnection()
        {
            SqlConnection con = new SqlConnection(GlobalVariables.SqlConnectionString);
            con.Open();
            return con;
        }

        /// <summary>
        /// The first column of the first row, or defaultValue when there is no row or it is NULL.
        /// </summary>
        public object GetValue(string sql, object defaultValue)
        {
            using (SqlConnection con = OpenConnection())
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                object value = cmd.ExecuteScalar();
                return value == null || value == DBNull.Value ? defaultValue : value;
            }
        }

        /// <summary>
        /// The rows of the first result. When raiseError is false, a failure gives an empty table.
        /// </summary>
        public DataTable ExecuteQuery(string sql, bool raiseError)
        {
            DataTable table = new DataTable();
            try
            {
                using (SqlConnection con = OpenConnection())
                using (SqlDataAdapter adapter = new SqlDataAdapter(sql, con))
                {
                    adapter.Fill(table);
                }
            }
            catch
            {
                if (raiseError)
                {
                    throw;
                }
            }
            return table;
        }

        /// <summary>
        /// Calls the stored procedure with the named parameters and returns all its results.
        /// </summary>
        public DataSet ExecuteDataSetProcedure(string procedureName, List<KeyValuePair> parameters)
        {
            DataSet ds = new DataSet();
            using (SqlConnection con = OpenConnection())
            using (SqlCommand cmd = new SqlCommand(procedureName, con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (KeyValuePair pair in parameters)
                {
                    cmd.Parameters.AddWithValue(pair.Key, pair.Value ?? DBNull.Value);
                }
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(ds);
                }
            }
            return ds;
        }
    }
}
