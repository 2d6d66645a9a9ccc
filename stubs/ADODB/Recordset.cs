// Stand-in for the ADODB interop assembly (ADO, a COM library that is not here). Only the
// Recordset member the library reads; a Recordset is handed in by the COM server that returns it.
namespace ADODB
{
    public interface Recordset
    {
        /// <summary>Number of records, -1 when the cursor cannot count them.</summary>
        int RecordCount { get; }
    }
}
