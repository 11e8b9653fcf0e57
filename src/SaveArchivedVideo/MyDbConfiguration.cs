/*
 * EF6 configuration that runs every System.Data.SqlClient operation through
 * SqlAzureExecutionStrategy, which retries transient SQL Server failures.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace SaveArchivedVideo
{
    public class MyDbConfiguration : DbConfiguration
    {
        public MyDbConfiguration()
        {
            SetExecutionStrategy("System.Data.SqlClient", () => new SqlAzureExecutionStrategy());
        }
    }
}
