/*
 * Entity Framework 6 context exposing DbSets for six entity classes; the attribute ties it to
 * MyDbConfiguration, so its SQL Server calls use that class's retrying execution strategy.
 */
using DBModel;
using System.Data.Entity;

namespace SaveArchivedVideo
{


    [DbConfigurationType(typeof(MyDbConfiguration))]
    public class DataContext : DbContext
    {
        public DbSet<User_ArchivedVideo> MUser_ArchivedVideo { get; set; }
        public DbSet<User_Video_Chat> MUser_Video_Chat { get; set; }

        public DbSet<Modules_Logs> MModules_Logs { get; set; }
        public DbSet<ArchivedVideo_Config> MArchivedVideo_Config { get; set; }
        public DbSet<ArchivedVideo_SrvDetails> MArchivedVideo_SrvDetails { get; set; }
        public DbSet<User_Master> MUserMaster { get; set; }
    }
}
