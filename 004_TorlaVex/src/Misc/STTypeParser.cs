/*
 * TryParse-style helpers that set the out value to false or 0 on failure. Booleans accept
 * true/false or 1/0 in any letter case. Floats and ints are screened character by character before
 * the framework parser is called.
 */
using System;

namespace TorlaVex.Misc
{
    public class STTypeParser {

        public static bool BoolTryParse(string str, out bool val)
        {
            val = false;
            if (string.IsNullOrEmpty(str))
                return false;

            str = str.ToLower();

            if (str=="true" || str=="1"){
                val=true;
                return true;
            }

            if (str=="false" || str=="0"){
                val=false;
                return true;
            }

            #region Error
            return false;
            #endregion
        }

        public static bool FloatTryParse(string str, out float val){
            val = 0;
            if (string.IsNullOrEmpty(str))
                return false;

            char[] cString = str.ToCharArray();

            bool success = true;
            bool decimalFound = false;

            // Allows digits, at most one dot and a leading minus. Exponents, plus signs and spaces
            // fail here, even though float.TryParse would accept them.
            for (int i = 0; i < cString.Length; i++)
            {
                var c = cString[i];
                if (c == '.'){
                    if (decimalFound)
                        success = false;

                    decimalFound=true;
                    continue;
                }

                if (i == 0 && c == '-')
                {
                    // Nothing can have failed at index 0 yet, so setting success to true changes
                    // nothing.
                    success = true;
                    continue;
                }


                // char.IsNumber accepts numerals beyond 0-9. float.TryParse then rejects them, so
                // the result is false.
                success &= char.IsNumber(c);
            }

            if (success)
            {
                // The dot is the decimal point whatever the system's regional settings are.
                success = float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
            {
                val = 0;
            }

            #region Error
            return success;
            #endregion
        }

        public static bool IntTryParse(string str, out int val)
        {
            val = 0;
            if (string.IsNullOrEmpty(str))
                return false;

            char[] cString = str.ToCharArray();

            bool success = true;

            for (int i = 0; i < cString.Length; i++)
            {
                var c = cString[i];

                if (i == 0)
                {
                    // Only the first character may be a minus sign. A lone "-" passes this check
                    // and is then rejected by int.TryParse.
                    success &= char.IsNumber(c) || c == '-';
                    continue;
                }

                success &= char.IsNumber(c);
            }

            if (success)
            {
                // Uses the current culture. Values beyond the int range make TryParse return
                // false.
                success = int.TryParse(str, out val);
            }
            else
            {
                val = 0;
            }

            #region Error
            return success;
            #endregion
        }
    }
}
