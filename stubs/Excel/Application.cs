// Stand-in for the Excel automation type (Microsoft.Office.Interop.Excel.Application).
// Excel is a host program that no package registry here serves; UnitRateUtility.IsExcelPresent
// only casts the running Excel object to this type, so an empty interface is the whole stand-in.
namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
    }
}
