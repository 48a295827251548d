/*
 * Parses text to an int, falling back to the given default (zero) when parsing fails.
 */
namespace Common
{
    public class ConvertHelper
    {
        public static int TryConvertToInt(string str,int defaultValue=0)
        {
            int result;
            bool isCorrect= int.TryParse(str, out result); 
            return isCorrect ? result : defaultValue;
        }

    }
}
