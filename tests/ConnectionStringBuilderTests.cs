/*
 * Checks that ConnectionStringBuilder turns one DatabaseInfo into two connection strings, one
 * naming the database and one without it, under both a SQL login and Windows authentication. Each
 * string is parsed back with SqlConnectionStringBuilder so the assertions compare single keys.
 */
using System.Data.SqlClient;
using Xunit;

namespace DataAccessLayer.Tests
{
    public class ConnectionStringBuilderTests
    {
        [Fact]
        public void ConnectionStringsCarryTheSqlLoginOrWindowsAuthenticationAndTheDatabaseWhenAsked()
        {
            DatabaseInfo databaseInfo = new DatabaseInfo { ServerName = "db01", DatabaseName = "DDC", UserName = "ddc", Password = "secret" };

            // Parsing the generated text back means key order and spelling inside the string do
            // not matter to the test.
            SqlConnectionStringBuilder withDatabase = new SqlConnectionStringBuilder(ConnectionStringBuilder.BuildWithDatabase(databaseInfo));
            SqlConnectionStringBuilder withoutDatabase = new SqlConnectionStringBuilder(ConnectionStringBuilder.BuildWithoutDatabase(databaseInfo));
            Assert.Equal(("db01", "DDC", false, "ddc", "secret"), (withDatabase.DataSource, withDatabase.InitialCatalog, withDatabase.IntegratedSecurity, withDatabase.UserID, withDatabase.Password));
            // The string built without a database must leave InitialCatalog empty while keeping
            // the server and the SQL login; its password is not asserted.
            Assert.Equal(("db01", "", false, "ddc"), (withoutDatabase.DataSource, withoutDatabase.InitialCatalog, withoutDatabase.IntegratedSecurity, withoutDatabase.UserID));

            // Flipping the same object to Windows authentication must turn on IntegratedSecurity
            // and drop the user name and password, while each string keeps or omits the catalog as
            // before.
            databaseInfo.WindowsAuthentication = true;
            withDatabase = new SqlConnectionStringBuilder(ConnectionStringBuilder.BuildWithDatabase(databaseInfo));
            withoutDatabase = new SqlConnectionStringBuilder(ConnectionStringBuilder.BuildWithoutDatabase(databaseInfo));
            Assert.Equal(("DDC", true, "", ""), (withDatabase.InitialCatalog, withDatabase.IntegratedSecurity, withDatabase.UserID, withDatabase.Password));
            Assert.Equal(("", true, ""), (withoutDatabase.InitialCatalog, withoutDatabase.IntegratedSecurity, withoutDatabase.UserID));
        }
    }
}
