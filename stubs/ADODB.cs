// Compile stand-in for ADODB, the Windows COM library that Main.GetDataTable names. No registry
// serves it here and OleDb does not run under Mono; nothing in the program calls GetDataTable.
// It holds only what GetDataTable names, and opening anything says the library is not here.
namespace ADODB
{
    using System;

    public enum CursorTypeEnum
    {
        adOpenForwardOnly = 0
    }

    public enum LockTypeEnum
    {
        adLockReadOnly = 1
    }

    public interface Connection
    {
        void Open(string ConnectionString, string UserID, string Password, int Options);
    }

    public interface Recordset
    {
        void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options);
    }

    public class ConnectionClass : Connection
    {
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            throw new NotSupportedException("ADODB is a Windows COM library and is not installed here.");
        }
    }

    public class RecordsetClass : Recordset
    {
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            throw new NotSupportedException("ADODB is a Windows COM library and is not installed here.");
        }
    }
}
