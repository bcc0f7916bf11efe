// Stand-in for the host's stored-procedure connection, which can't be had here: it hands each
// command on to MySqlConnector against MariaDB. The connection string is read from the
// SAP_INVENTORY_CONNECTION environment variable and defaults to a MariaDB on this machine.
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace FASTER.Application.Common
{
    public sealed class ZennotiaConnectionManager : IDisposable
    {
        public const string ConnectionVariable = "SAP_INVENTORY_CONNECTION";
        public const string DefaultConnectionString = "Server=localhost;Port=3306;User ID=sapinventory;Password=sapinventory;Database=integration";

        private readonly MySqlConnection _connection;

        private ZennotiaConnectionManager(string connectionString)
        {
            _connection = new MySqlConnection(connectionString);
        }

        /// <summary>
        /// A manager for the tenant's database; every tenant shares the one connection setting.
        /// </summary>
        public static ZennotiaConnectionManager GetMultiTennantManager(string tenant = null)
        {
            return new ZennotiaConnectionManager(Environment.GetEnvironmentVariable(ConnectionVariable) ?? DefaultConnectionString);
        }

        public CommandWrapper CreateCommand(CommandType commandType, string commandText)
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
            return new CommandWrapper(new MySqlCommand(commandText, _connection) { CommandType = commandType });
        }

        public DbParameter CreateParameter(string name, object value)
        {
            return new MySqlParameter(name, value ?? DBNull.Value);
        }

        public DbParameter CreateOutParameter(string name, DbType dbType)
        {
            return new MySqlParameter { ParameterName = name, DbType = dbType, Direction = ParameterDirection.Output };
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }

    public sealed class CommandWrapper : IDisposable
    {
        private readonly MySqlCommand _command;

        internal CommandWrapper(MySqlCommand command)
        {
            _command = command;
        }

        public DbParameterCollection Parameters => _command.Parameters;

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }

        public int ExecuteNonQuery(bool doNotUseCommandTimeout = false)
        {
            UseTimeout(doNotUseCommandTimeout);
            return _command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(bool doNotUseCommandTimeout)
        {
            UseTimeout(doNotUseCommandTimeout);
            return _command.ExecuteReader();
        }

        /// <summary>
        /// A command timeout of 0 lets the command run as long as it takes.
        /// </summary>
        private void UseTimeout(bool doNotUseCommandTimeout)
        {
            if (doNotUseCommandTimeout)
                _command.CommandTimeout = 0;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
