/*
 * Returns character sets as plain char arrays of the kind string.Split accepts. The newline and
 * whitespace sets are built once and cached, so every caller shares the same array, and changing
 * it changes it for all later callers.
 */
namespace Foundation
{
    public static class NSCharacterSet
    {
        static char[] newLineCharacterSet_;
        static char[] whitespaceCharacterSet_;

        public static char[] newlineCharacterSet()
        {
            if(newLineCharacterSet_==null)
                newLineCharacterSet_ = new char[]{'\n','\r'};

            return newLineCharacterSet_;
        }

        public static char[] whitespaceCharacterSet()
        {
            if(whitespaceCharacterSet_==null)
                whitespaceCharacterSet_ = new char[]{' ','\t'};
            
            return whitespaceCharacterSet_;
        }

        public static char[] characterSetWithCharactersInString(string aString) 
        {
            var charList = new System.Collections.Generic.List<char>();
            // Keeps duplicates and follows the string's order, so "aba" gives 'a', 'b', 'a'.
            foreach(var c in aString)
            {
                charList.Add(c);
            }

            return charList.ToArray();
        }
    }
}
