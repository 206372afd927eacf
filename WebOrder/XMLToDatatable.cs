using System.Data;
using System.IO;

/// <summary>Turns an XML document of rows (a root holding one element per row) into a table.</summary>
public static class XMLToDatatable
{
    public static DataTable XMLDataToDataTable(string xml)
    {
        DataSet ds = new DataSet();
        using (StringReader reader = new StringReader(xml))
            ds.ReadXml(reader);
        return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
    }
}
