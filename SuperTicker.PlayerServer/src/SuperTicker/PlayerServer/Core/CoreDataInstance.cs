/*
 * Binds a database connection, built either from a connection string or from server, port,
 * credentials and a timeout defaulting to 15, to the Instance passed in, exposed as CoreInstance.
 */
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
    public class CoreDataInstance : DataInstance
    {
        public CoreDataInstance(Instance p, string database, string connectionString) : base(database, connectionString)
        {
            CoreInstance = p;
        }

        public CoreDataInstance(Instance p, string server, int port, string user, string password, string database, int timeout = 15) : base(server, port, user, password, database, timeout)
        {
            CoreInstance = p;
        }

        public Instance CoreInstance { get; private set; }
    }
}
