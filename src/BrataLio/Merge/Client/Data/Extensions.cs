/*
 * Turns a ResponseResult into its numeric value as text, so a value of 3 becomes "3" rather than
 * the member name.
 */
using BrataLio.Merge.Client.Data.Responses;

namespace BrataLio.Merge.Client.Data
{
    public static class Extensions
    {
        public static string ValueToString(this ResponseResult result)
        {
            // Explicit cast
            return ((int)result).ToString();
        }
        
    }
}
