using System;

namespace com.fenbenix.td.utils.lobby
{
    /// <summary>
    /// Reads options the game was started with (for example by a launcher or lobby).
    /// </summary>
    public static class CommandLineUtils
    {
        private const string LOCALE_OPTION = "-locale";

        /// <summary>
        /// The language given as "-locale &lt;lang&gt;" or "-locale=&lt;lang&gt;" on the command
        /// line; null when there is none.
        /// </summary>
        public static string FindLocale()
        {
            string[] args;
            try
            {
                args = Environment.GetCommandLineArgs();
            }
            catch (NotSupportedException)
            {
                return null;
            }

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.Equals(arg, LOCALE_OPTION, StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                        return args[i + 1];
                    return null;
                }

                if (arg.StartsWith(LOCALE_OPTION + "=", StringComparison.OrdinalIgnoreCase))
                {
                    string value = arg.Substring(LOCALE_OPTION.Length + 1);
                    return string.IsNullOrEmpty(value) ? null : value;
                }
            }

            return null;
        }
    }
}
