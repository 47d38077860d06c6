// Stand-in for System.Data.OleDb.OleDbSchemaGuid (the Access/Jet engine is not to be had on Linux;
// Mono throws): names the schema rowsets that OleDbConnection.GetOleDbSchemaTable answers from SQLite.
using System;

namespace System.Data.OleDb
{
    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
        public static readonly Guid Columns = Guid.NewGuid();
        public static readonly Guid Primary_Keys = Guid.NewGuid();
        public static readonly Guid Constraint_Column_Usage = Guid.NewGuid();
    }
}
