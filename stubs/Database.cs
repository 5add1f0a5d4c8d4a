// Stand-in for Enterprise Library's data block (not served here): the members this site calls, on PostgreSQL through Npgsql.
using System.Configuration;
using System.Linq;
using Npgsql;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        // What the second argument means is not known from its caller; it is taken and not used.
        public static Database CreateDatabase(string name, bool blnUnknown)
        {
            return new Database { strConnection = ConfigurationManager.ConnectionStrings[name].ConnectionString };
        }
    }

    public class Database
    {
        internal string strConnection;

        // Calls the stored procedure with the values, in order, as parameters.
        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            using (var conn = new NpgsqlConnection(strConnection))
            using (var cmd = new NpgsqlCommand("CALL " + storedProcedureName + "(" + string.Join(", ", parameterValues.Select((v, i) => "@p" + i)) + ")", conn))
            {
                for (int i = 0; i < parameterValues.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, parameterValues[i]);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
