// Stand-in for System.Data.OleDb.OleDbCommand on the Jet 4.0 provider, run by SQLite. Jet binds
// parameters by position and ignores their names, so "?" and "@Name" markers may mix in one
// statement; both are turned into "?" and take the parameters in the order they were added.
// Jet's Long is a 32-bit integer, so an integer scalar (e.g. MAX of an id) comes back as Int32.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
  internal sealed class OleDbCommand
  {
    private static readonly Regex NamedMarker = new Regex(@"@\w+");

    private readonly string _commandText;

    private readonly OleDbConnection _connection;

    public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

    public OleDbCommand(string cmdText, OleDbConnection connection)
    {
      _commandText = cmdText;
      _connection = connection;
    }

    private SqliteCommand CreateSqliteCommand()
    {
      var tCommand = new SqliteCommand(NamedMarker.Replace(_commandText, "?"), _connection.Sqlite);
      foreach (OleDbParameter tParameter in Parameters.Items)
      {
        tCommand.Parameters.Add(tParameter.ToSqlite());
      }
      return tCommand;
    }

    public int ExecuteNonQuery()
    {
      using (SqliteCommand tCommand = CreateSqliteCommand())
      {
        return tCommand.ExecuteNonQuery();
      }
    }

    public object ExecuteScalar()
    {
      using (SqliteCommand tCommand = CreateSqliteCommand())
      {
        object tValue = tCommand.ExecuteScalar();
        return tValue is long tLong ? (object) (int) tLong : tValue;
      }
    }

    public OleDbDataReader ExecuteReader()
    {
      SqliteCommand tCommand = CreateSqliteCommand();
      return new OleDbDataReader(tCommand, tCommand.ExecuteReader());
    }
  }
}
