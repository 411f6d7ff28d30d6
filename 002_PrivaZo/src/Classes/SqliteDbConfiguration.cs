/*
 * Code-based Entity Framework configuration that registers the SQLite ADO.NET factory, the EF6
 * provider factory and its provider services. All three use the name of the assembly holding
 * SQLiteProviderFactory as the invariant name.
 */
using System.Data.Entity;
using System.Data.Common;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Data.SQLite.EF6;
using System.Data.Entity.Core.Common;

namespace PrivaZo.Classes
{
    internal class SqliteDbConfiguration : DbConfiguration
    {
        public SqliteDbConfiguration()
        {
            var assemblyName = typeof(SQLiteProviderFactory).Assembly.GetName().Name;
            RegisterDbProviderFactories(assemblyName);

            SetProviderFactory(assemblyName,SQLiteFactory.Instance);
            SetProviderFactory(assemblyName,SQLiteProviderFactory.Instance);
            SetProviderServices(assemblyName,(DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }

        /// <summary>
        /// Adds a row to the DbProviderFactories table of the loaded system.data section at
        /// runtime. Any existing row whose third column, the invariant name, matches is removed
        /// first, so repeated registration leaves one row. When the section can't be read as a
        /// DataSet, nothing is added.
        /// </summary>
        private static void RegisterDbProviderFactories(string assemblyName)
        {
            // Inject the SQLite Data Provider into the providers
            var data = System.Configuration.ConfigurationManager.GetSection("system.data") as System.Data.DataSet;
            // Insure the dataset is loaded
            if (data != null)
            {
                // Grab the providers table
                System.Data.DataTable dbpFactories = data.Tables.OfType<System.Data.DataTable>().First(x => x.TableName == typeof(System.Data.Common.DbProviderFactories).Name);

                var dRow = dbpFactories.Rows.OfType<System.Data.DataRow>().FirstOrDefault(x => x.ItemArray[2].ToString() == assemblyName);
                if (dRow != null)
                    dbpFactories.Rows.Remove(dRow);
                // Add the new row to the data set
                dbpFactories.Rows.Add("SQLite Data Provider (Entity Framework 6)", ".NET Framework Data Provider for SQLite (Entity Framework 6)", assemblyName, typeof(SQLiteProviderFactory).AssemblyQualifiedName);
            }
        }
    }
}
