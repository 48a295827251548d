/*
 * Checks whether text looks like an email address, allowing surrounding whitespace and a last
 * domain label of 2 to 5 characters.
 */
using System.Text.RegularExpressions;

namespace Common
{
    public class RegexHelper
    {
        public static bool IsEmail(string str)
        {

            Regex regex = new Regex(@"^\s*([A-Za-z0-9_-]+(\.\w+)*@(\w+\.)+\w{2,5})\s*$");
            if (regex.IsMatch(str))
            {
                return true;
            }
            return false;
        }
    }
}
