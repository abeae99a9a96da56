// Stand-in for System.Data.OleDb.OleDbParameter, OleDbParameterCollection and OleDbType on the
// Jet 4.0 provider. Names play no part in binding, which goes by position, so none is kept.
// All stand-in types are internal: they serve only DbAccess and hide nothing from other assemblies.
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
  internal enum OleDbType
  {
    Date = 7
  }

  internal sealed class OleDbParameter
  {
    private readonly OleDbType? _oleDbType;

    public object Value { get; set; }

    public OleDbParameter(string name, OleDbType dataType)
    {
      _oleDbType = dataType;
    }

    internal OleDbParameter(object value)
    {
      Value = value;
    }

    internal SqliteParameter ToSqlite()
    {
      var tParameter = new SqliteParameter { Value = Value };
      if (_oleDbType == OleDbType.Date) {
        tParameter.DbType = DbType.DateTime;
      }
      return tParameter;
    }
  }

  internal sealed class OleDbParameterCollection
  {
    internal List<OleDbParameter> Items { get; } = new List<OleDbParameter>();

    public OleDbParameter AddWithValue(string parameterName, object value)
    {
      return Add(new OleDbParameter(value));
    }

    public OleDbParameter Add(OleDbParameter value)
    {
      Items.Add(value);
      return value;
    }
  }
}
