// Stands in for exCSV (a CSV reader asset for Unity). The scripts only name its namespace
// (`using exCSV;`) and call none of its members, so the namespace holds one empty class.
namespace exCSV
{
	public static class CSVReader
	{
	}
}
