// Stand-in for System.Data.OleDb.OleDbDataReader on the Jet 4.0 provider, reading SQLite rows.
// Values come back as the Jet column types would give them: the schema declares Long as INT
// (Int32), Integer as SMALLINT (Int16), Yes/No as BIT (bool) and Date as DATETIME (DateTime).
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
  internal sealed class OleDbDataReader
  {
    private readonly SqliteCommand _command;

    private readonly SqliteDataReader _reader;

    internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
    {
      _command = command;
      _reader = reader;
    }

    public bool HasRows => _reader.HasRows;

    public object this[string name] => _reader[name];

    public bool Read()
    {
      return _reader.Read();
    }

    public int GetInt32(int ordinal)
    {
      return _reader.GetInt32(ordinal);
    }

    public void Close()
    {
      _reader.Close();
      _command.Dispose();
    }
  }
}
