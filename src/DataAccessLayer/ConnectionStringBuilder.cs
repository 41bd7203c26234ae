/*
 * Builds SQL Server connection strings from a DatabaseInfo in two variants that differ only in
 * whether InitialCatalog is set.
 */
using System.Data.SqlClient;

namespace DataAccessLayer
{
    public static class ConnectionStringBuilder
    {
        public static string BuildWithDatabase(DatabaseInfo dbInfo)
        {
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            connectionString.DataSource = dbInfo.ServerName;
            connectionString.IntegratedSecurity = dbInfo.WindowsAuthentication;
            // User name and password are set only for SQL authentication; with integrated security
            // the process identity is used.
            if (!dbInfo.WindowsAuthentication)
            {
                connectionString.UserID = dbInfo.UserName;
                connectionString.Password = dbInfo.Password;
            }
            connectionString.InitialCatalog = dbInfo.DatabaseName;
            // Allows 300 seconds for opening a connection.
            connectionString.ConnectTimeout = 300;

            return connectionString.ConnectionString;
        }

        /// <summary>
        /// Without InitialCatalog the login's default database is used, which lets CreateDatabase
        /// connect before the target database exists.
        /// </summary>
        public static string BuildWithoutDatabase(DatabaseInfo dbInfo)
        {
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            connectionString.DataSource = dbInfo.ServerName;
            connectionString.IntegratedSecurity = dbInfo.WindowsAuthentication;
            if (!dbInfo.WindowsAuthentication)
            {
                connectionString.UserID = dbInfo.UserName;
                connectionString.Password = dbInfo.Password;
            }
            connectionString.ConnectTimeout = 300;

            return connectionString.ConnectionString;
        }
    }
}
