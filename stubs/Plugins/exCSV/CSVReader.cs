// Stands in for exCSV (a CSV reader asset for Unity). The scripts only name its namespace
// (`using exCSV;`) and call none of its members; a namespace reaches another assembly only with a type in it.
namespace exCSV { internal static class Marker { } }
