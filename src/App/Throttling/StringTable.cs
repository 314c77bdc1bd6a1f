// Placeholder: the code's own hidden strings are not decoded here. GetString stands in for the
// string table and returns one fixed placeholder for every id.
namespace App.Throttling
{
    public static class StringTable
    {
        public static string GetString(int id) => "HIDDEN";
    }
}
