// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess.Client), which no package serves here.
// Only the members the code calls. There is no Oracle client behind it: opening a connection fails
// with a clear message, and a connection never opened lets no command, transaction or reader run,
// so every caller ends in its error path; no query is answered.
using System;
using System.Collections.Generic;
using System.Data;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }
        public string ConnectionString { get; set; }
        public ConnectionState State { get { return ConnectionState.Closed; } }

        public void Open()
        {
            throw new InvalidOperationException("Cannot open an Oracle connection: no Oracle client (ODP.NET, Oracle.DataAccess) is installed; this build carries only a stand-in.");
        }
        public void Close() { }
        public void Dispose() { }
        public OracleTransaction BeginTransaction(IsolationLevel isolationLevel) { throw NotOpen(); }

        internal static Exception NotOpen() { return new InvalidOperationException("Connection must be open for this operation"); }
    }

    public sealed class OracleTransaction : IDisposable
    {
        private OracleTransaction() { }
        public void Commit() { throw OracleConnection.NotOpen(); }
        public void Rollback() { throw OracleConnection.NotOpen(); }
        public void Dispose() { }
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string parameterName, object obj) { ParameterName = parameterName; Value = obj; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter> { }

    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand(string cmdText, OracleConnection conn) { CommandText = cmdText; Connection = conn; Parameters = new OracleParameterCollection(); }
        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public bool BindByName { get; set; }
        public OracleParameterCollection Parameters { get; private set; }

        public object ExecuteScalar() { throw OracleConnection.NotOpen(); }
        public int ExecuteNonQuery() { throw OracleConnection.NotOpen(); }
        public OracleDataReader ExecuteReader() { throw OracleConnection.NotOpen(); }
        public void Dispose() { }
    }

    public sealed class OracleDataReader : IDisposable
    {
        private OracleDataReader() { }
        public bool Read() { throw OracleConnection.NotOpen(); }
        public string GetString(int i) { throw OracleConnection.NotOpen(); }
        public void Dispose() { }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
        public OracleCommand SelectCommand { get; set; }

        // Fill opens the command's closed connection itself.
        public int Fill(DataTable dataTable) { SelectCommand.Connection.Open(); throw OracleConnection.NotOpen(); }
        public void Dispose() { }
    }
}
