/*
 * Cuts a string to a maximum length, appending the optional suffix only when something was
 * removed.
 */
namespace Common
{
    public class StringHelper
    {
        public static string SubString(string input, int length, string extra = null)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;
            if (input.Length <= length)
                return input;
            return input.Substring(0, length) + extra;
        }
    }
}
