using System.Text;

namespace TorlaVex.Misc
{
    /// <summary>
    /// String operations done in place on a StringBuilder, so that text that changes each frame
    /// needs no new strings.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// The index of the first c at or after start, or -1 when there is none.
        /// </summary>
        public static int FindNext(this StringBuilder builder, char c, int start)
        {
            for (int i = start; i < builder.Length; ++i)
            {
                if (builder[i] == c)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Appends the characters of source from start up to, but not including, end.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder builder, StringBuilder source, int start, int end)
        {
            return builder.Append(source, start, end - start);
        }

        /// <summary>
        /// Replaces the builder's text with the formatted text.
        /// </summary>
        public static StringBuilder Format(this StringBuilder builder, string format, params object[] args)
        {
            builder.Length = 0;
            return builder.AppendFormat(format, args);
        }
    }
}
