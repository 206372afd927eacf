/*
 * Gives LINQ to SQL a typed view of three WebOrder tables: each property returns the Table<T> that
 * queries start from, and the attributes on the row classes map each public field to a column of
 * the same name.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

/// <summary>LINQ to SQL over the WebOrder database (WebConfigINI section WebOrderConnection): the tables the site queries.</summary>
public class dbDataContext : DataContext
{
    public dbDataContext() : base(WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection))
    {
    }

    public Table<configuration> configurations
    {
        get { return GetTable<configuration>(); }
    }

    public Table<company_master> company_masters
    {
        get { return GetTable<company_master>(); }
    }

    public Table<Product_Master> Product_Masters
    {
        get { return GetTable<Product_Master>(); }
    }
}

/// <summary>
/// With no primary-key column, configuration rows can be queried, but LINQ to SQL refuses to
/// insert, update or delete them through this context.
/// </summary>
[Table(Name = "configuration")]
public class configuration
{
    [Column] public string Conf_name;
    [Column] public string conf_value;
}

[Table(Name = "company_master")]
public class company_master
{
    [Column(IsPrimaryKey = true)] public int cmp_id;
    [Column] public string cmp_name;
    [Column] public string cmp_street;
    [Column] public string cmp_place;
    [Column] public string cmp_city;
    [Column] public string cmp_pincode;
    [Column] public string cmp_mobileno;
    [Column] public string cmp_OfficePhone1;
}

[Table(Name = "Product_Master")]
public class Product_Master
{
    [Column(IsPrimaryKey = true)] public int Prod_Code;
    [Column] public int Prod_BaseUnit;
    [Column] public int Prod_Recent_SalTax;
}
