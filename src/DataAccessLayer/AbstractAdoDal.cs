/*
 * Creates a SQL Server database when it is absent and then builds its objects inside one
 * transaction. CreateDatabase connects to the server without a catalog and runs a conditional
 * CREATE DATABASE. It then calls CreateDbObjects, which opens a connection to the named database
 * and starts a transaction. That connection and transaction are kept in protected fields so the
 * subclass's ExecuteDbObjects can run its commands on them before the work is committed or rolled
 * back.
 */
using System;
using System.Data.SqlClient;
using Errors;

namespace DataAccessLayer
{
    public abstract class AbstractAdoDal
    {
        protected DatabaseInfo dbInfo;
        /// <summary>
        /// Set only while CreateDbObjects runs; subclasses must use these two fields so their
        /// commands join the open transaction.
        /// </summary>
        protected SqlConnection connection;
        protected SqlTransaction transaction;
        private string connectionString;

        public AbstractAdoDal(DatabaseInfo databaseInfo)
        {
            dbInfo = databaseInfo;
            connectionString = ConnectionStringBuilder.BuildWithDatabase(dbInfo);
        }

        private void Open()
        {
            connection = new SqlConnection(connectionString);
            connection.Open();
        }

        private void Close()
        {
            connection.Close();
        }

        public void CreateDatabase()
        {
            // No catalog here, because connecting to a database that does not exist yet would
            // fail.
            SqlConnection conn = new SqlConnection(ConnectionStringBuilder.BuildWithoutDatabase(dbInfo));
            conn.Open();
            SqlCommand command = conn.CreateCommand();
            // CREATE DATABASE cannot take a variable name, so the parameter is wrapped with
            // QUOTENAME into dynamic SQL.
            command.CommandText = "IF NOT EXISTS (SELECT name FROM sysdatabases WHERE name = @databaseName) " +
                "BEGIN DECLARE @sql nvarchar(max) = N'create database ' + QUOTENAME(@databaseName) + N' COLLATE SQL_Latin1_General_CP1_CI_AS'; EXEC (@sql) END";
            command.Parameters.AddWithValue("@databaseName", dbInfo.DatabaseName);
            command.ExecuteNonQuery();
            conn.Close();

            
            // Runs only after the database is known to exist, because its connection string names
            // that database.
            CreateDbObjects();
        }

        private void CreateDbObjects()
        {
            Open();
            transaction = connection.BeginTransaction();
            try
            {
                ExecuteDbObjects();
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                // Rollback runs first, so any failed object creation leaves no partial changes
                // from this transaction.
                throw new SysazoCustomException("Error in creating the tables in the database", SysazoCustomException.GetInnermostException(ex));
            }
            finally
            {
                Close();
            }
        }

        protected abstract void ExecuteDbObjects();
    }
}
