// Placeholder: the code's own hidden strings are not decoded here. DeDe stands in for the
// decoder and returns one fixed placeholder for every input.
namespace BelsaRen.Utils
{
    public static class SecurityUtils
    {
        public static string DeDe(string encoded) => "HIDDEN";
    }
}
