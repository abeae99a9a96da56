// Stand-in for System.Data.OleDb.OleDbConnection with the Microsoft Jet 4.0 OLE DB provider, which
// exists only on 32-bit Windows. The .mdb named by "Data Source" is an SQLite file here, opened
// through Mono.Data.Sqlite. Like Jet, opening a file that does not exist fails.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
  internal sealed class OleDbConnection : IDisposable
  {
    internal SqliteConnection Sqlite { get; }

    public OleDbConnection(string connectionString)
    {
      // "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=...": only the file is kept.
      var tJet = new SqliteConnectionStringBuilder(connectionString);
      Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder {
        DataSource = (string) tJet["Data Source"],
        FailIfMissing = true
      }.ToString());
    }

    public void Open()
    {
      Sqlite.Open();
    }

    public void Dispose()
    {
      Sqlite.Dispose();
    }
  }
}
