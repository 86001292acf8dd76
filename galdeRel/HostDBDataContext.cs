/*
 * LINQ to SQL context for a database file in isolated storage, exposing a single Hosts table.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace galdeRel
{
    public class HostDBDataContext:DataContext
    {
        public static string DBConnectionString = "Data Source=isostore:/host.sdf";
        public HostDBDataContext(string connectionString)
            :base(connectionString)
        { }

        public Table<Host> Hosts;
    }
}
