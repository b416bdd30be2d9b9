// Replaces System.Data.SqlClient, SQL Server's client: there is no SQL Server here.
namespace System.Data.SqlClient
{
    /// <summary>A named parameter of a procedure call.</summary>
    public class SqlParameter
    {
    }
}
