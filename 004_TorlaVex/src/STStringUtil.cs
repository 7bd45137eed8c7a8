/*
 * Static text helpers: a shared StringBuilder pool, trailing-number incrementing, word wrapping by
 * a SpriteFont's measured width, and space-delimited tokenizing. PopStringBuilder and
 * PushStringBuilder work as a pair: a builder taken from the pool goes back when done, and is
 * cleared on return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex
{
    public class STStringUtil
    {
        /// <summary>
        /// Unbounded. It holds every builder that has been pushed and not yet popped.
        /// </summary>
        private static Queue<StringBuilder> stringBuilderPool = new Queue<StringBuilder>();

        public static StringBuilder PopStringBuilder()
        {
            if (stringBuilderPool.Count > 0)
                return stringBuilderPool.Dequeue();
            return new StringBuilder();
        }

        public static void PushStringBuilder(StringBuilder stringBuilder)
        {
            // Clears the content so the next Pop gets an empty builder. The capacity is kept.
            stringBuilder.Length = 0;
            stringBuilderPool.Enqueue(stringBuilder);
        }

        public static string GetNextStringIncrement(string original)
        {
            // Reads the last character, so an empty string throws.
            if (char.IsDigit(original[original.Length - 1]))
            {
                string digitString = "";
                int i = 0;
                char c;

                // Trailing digits are collected from the end and come out reversed: "Item19" gives
                // "91", which is then reversed to "19".
                for (i = original.Length - 1; i >= 0; i--)
                {
                    c = original[i];
                    if (!char.IsDigit(c))
                        break;
                    digitString += c;
                }

                digitString = ReverseString(digitString);
                int nonDigitStringLength = original.Length - digitString.Length;

                string nonDigitString = original.Remove(nonDigitStringLength, original.Length - nonDigitStringLength);

                // A run of digits beyond the int range throws. Leading zeros are lost: "A007"
                // becomes "A8".
                int digit = int.Parse(digitString);
                return nonDigitString + ++digit;
            }
            // With no trailing digit, 1 is appended: "Item" becomes "Item1".
            return (original + 1).ToString();
        }

        public static string ReverseString(string original)
        {
            string retVal = "";
            for (int i = original.Length - 1; i >= 0; i--)
            {
                retVal += original[i];
            }
            return retVal;
        }

        public static List<string> SplitIntoLines(string original, SpriteFont font, float maxWidth)
        {
            List<string> lines = new List<string>();
            SplitIntoLines(original, font, maxWidth, ref lines);
            return lines;
        }

        /// <summary>
        /// Measures tokens one by one, with a space between tokens on a line, and starts a new
        /// line when the next token would exceed maxWidth. A token wider than maxWidth gets a line
        /// of its own. lines is cleared first.
        /// </summary>
        public static void SplitIntoLines(string original, SpriteFont font, float maxWidth, ref List<string> lines)
        {
            lines.Clear();
            char[] delimiter = new char[1] { ' ' };
            string[] tokens = original.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();

            int i = 0;
            float sw = 0;
            float spaceWidth = font.MeasureString(" ").X;
            while (i < tokens.Length)
            {
                Vector2 ssize = font.MeasureString(tokens[i]);
                float gap = sb.Length > 0 ? spaceWidth : 0;

                // The first token on a line is always taken, even if it is wider than maxWidth, so
                // the loop always advances.
                if (sw + gap + ssize.X <= maxWidth || sb.Length == 0)
                {
                    if (sb.Length > 0)
                        sb.Append(' ');
                    sb.Append(tokens[i]);
                    i++;
                    sw += gap + ssize.X;
                    continue;
                }
                else
                {
                    // Closes the current line. The same token is measured again on the next pass,
                    // against an empty line.
                    lines.Add(sb.ToString());
                    sb.Length = 0;
                    sw = 0;
                }
            }

            // Always true after the loop. It adds the last line, so empty input yields a single
            // empty line.
            if (i== tokens.Length)
            {
                lines.Add(sb.ToString());
                sb.Length = 0;
            }
        }

        /// <summary>
        /// Builds output from original one space-terminated piece at a time until a piece would
        /// make it wider than maxWidth. If no further space is found, it returns at once, leaving
        /// output as built so far and outputWidth at 0.
        /// </summary>
        public static void GetClosestStringOfWidth(StringBuilder original, ref StringBuilder output, SpriteFont font, float maxWidth, out float outputWidth){
            output.Length = 0;
            char breakChar = ' ';
            outputWidth = 0;

            int iter = 0;
            int search = 0;
            Vector2 size;

            while (true)
            {
                search = StringBuilderExtensions.FindNext(original, breakChar, iter);
                if (search < 0)
                {
                    return;
                }

                StringBuilderExtensions.Concat(output, original, iter, search + 1);

                size = font.MeasureString(output);
                if (size.X > maxWidth)
                    break;
                iter = search + 1;
            }

            // Cuts output back to iter characters, the text before the piece that overflowed, and
            // measures it.
            output.Length = iter;
            outputWidth = font.MeasureString(output).X;
        }

        public static string GetFirstToken(string str, out string remainingString)
        {
            char[] delimiter = new char[1] { ' ' };
            // Leading spaces are trimmed, so remainingString starts right after the token and
            // keeps its own leading space: "  go north" gives "go" and " north".
            str = str.TrimStart(delimiter);
            string[] tokens = str.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

            string token;
            if (tokens.Length > 0)
            {
                token = tokens[0];

                remainingString = str.Substring(token.Length);
            }
            else
            {
                token="";
                remainingString = "";
            }

            #region Error
            return token;
            #endregion
        }

        public static string ConcatenateTokens(string[] tokens, string delim)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < tokens.Length; i++)
            {
                sb.Append(tokens[i]);
                // No delimiter follows the last token. An empty array gives an empty string.
                if (i != tokens.Length - 1)
                    sb.Append(delim);
            }

            return sb.ToString();
        }
    }
}
