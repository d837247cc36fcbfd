// Stand-in for the maker's native table of hidden strings (NativeInterop). It decodes nothing and
// holds no text: each offset answers a short marker made from the offset itself.
namespace NativeInterop
{
    public static class NativeHelper
    {
        /// <summary>
        /// Never empty, because callers hand the answer to String.Replace as the old value.
        /// </summary>
        public static string DecryptString(int offset)
        {
            return "[" + offset + "]";
        }
    }
}
