// Stand-in shim for running MySql.Data 6.9.5 against MariaDB (which stands in for SQL Server):
// MariaDB's SHOW COLLATION returns rows with a NULL Id and names the 3-byte charset utf8mb3,
// which the driver cannot read when it opens a connection. This interceptor answers that query
// from information_schema instead. It is named in the connection string (commandinterceptors=).
using System.Data;
using MySql.Data.MySqlClient;

namespace MinoVex.Stubs
{
    public class MariaDbCollationInterceptor : BaseCommandInterceptor
    {
        const string Collations = "SELECT COLLATION_NAME AS Collation, REPLACE(CHARACTER_SET_NAME,'utf8mb3','utf8') AS Charset, ID AS Id, IS_DEFAULT AS `Default`, IS_COMPILED AS Compiled, SORTLEN AS Sortlen FROM information_schema.COLLATIONS WHERE ID IS NOT NULL";

        public override bool ExecuteReader(string sql, CommandBehavior behavior, ref MySqlDataReader returnValue)
        {
            if (sql.Trim().ToUpperInvariant() != "SHOW COLLATION")
                return false;
            var command = new MySqlCommand(Collations, ActiveConnection);
            returnValue = command.ExecuteReader(behavior);
            return true;
        }
    }
}
