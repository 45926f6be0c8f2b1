using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;

/// <summary>
/// The web-order pages' LINQ to SQL context over calleriaConnectionString: the settings table and
/// the product master, with the columns the pages read (what the site's .dbml would generate).
/// </summary>
public class dbDataContext : DataContext
{
    public dbDataContext()
        : base(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString)
    {
    }

    public Table<configuration> configurations { get { return GetTable<configuration>(); } }
    public Table<Product_Master> Product_Masters { get { return GetTable<Product_Master>(); } }
}

[Table(Name = "dbo.configuration")]
public class configuration
{
    [Column(Name = "conf_id", IsPrimaryKey = true)] public int conf_id;
    [Column(Name = "conf_role_id")] public int conf_role_id;
    [Column(Name = "conf_name")] public string Conf_name;
    [Column(Name = "conf_value")] public string conf_value;
}

[Table(Name = "dbo.Product_Master")]
public class Product_Master
{
    [Column(Name = "Prod_Code", IsPrimaryKey = true)] public int Prod_Code;
    [Column(Name = "Prod_Name")] public string Prod_Name;
    [Column(Name = "Prod_BaseUnit")] public int Prod_BaseUnit;
    [Column(Name = "Prod_Recent_SalTax")] public int Prod_Recent_SalTax;
}
