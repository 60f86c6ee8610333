/*
 * Reads command-line switches from WPF startup arguments. Matching is case-insensitive and
 * supports bare flags as well as prefix flags whose value follows directly. The integer and
 * TimeSpan readers build on the string reader and fall back to -1 and zero. RefineNestedArguments
 * separately rewrites a single command string: it splits it at each "/" and wraps every value
 * after ":" in double quotes.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace Norvomex.Reporter.Helpers
{
    public class ArgumentHelper
    {
        /// <summary>
        /// Each argument is trimmed and lowercased, then must equal the lowercased flag exactly;
        /// the flag itself is not trimmed. Any exception, such as a null flag, gives false.
        /// </summary>
        public static bool HasFlag(StartupEventArgs e, string flag)
        {
            bool hasFlag = false;

            try
            {
                if (null != e.Args && 0 != e.Args.Length)
                {
                    foreach (string rawParameter in e.Args)
                    {
                        if (rawParameter.ToLower().Trim().CompareTo(flag.ToLower()) == 0)
                        {
                            hasFlag = true;
                        }
                    }
                }
            }
            catch
            {
                hasFlag = false;
            }

            return hasFlag;
        }

        /// <summary>
        /// Matches by prefix, and the last matching argument wins. The value keeps its original
        /// case and trailing spaces, e.g. flag "/port:" with argument "/port:8080" gives "8080". It
        /// returns null when nothing matches.
        /// </summary>
        public static string ParseStringValueByFlag(StartupEventArgs e, string flag)
        {
            string value = null;

            try
            {
                if (null != e.Args && 0 != e.Args.Length)
                {
                    foreach (string rawParameter in e.Args)
                    {
                        if (rawParameter.ToLower().Trim().StartsWith(flag.ToLower()))
                        {
                            // TrimStart on the original argument lines its offsets up with the
                            // trimmed text that was compared, so flag.Length skips exactly the
                            // flag.
                            value = rawParameter.TrimStart().Substring(flag.Length);
                        }
                    }
                }
            }
            catch
            {
                value = null;
            }

            return value;
        }

        public static int ParseIntegerValueByFlag(StartupEventArgs e, string flag)
        {
            int value = -1;

            try
            {
                // A missing flag yields null, whose Trim throws, so absent and non-numeric values
                // both end as -1.
                value = Int32.Parse(ParseStringValueByFlag(e, flag).Trim());
            }
            catch
            {
                value = -1;
            }

            return value;
        }

        public static TimeSpan ParseTimeSpanValueByFlag(StartupEventArgs e, string flag)
        {
            TimeSpan value = new TimeSpan(0);

            try
            {
                // For example, "/t:00:05:00" with flag "/t:" gives five minutes; a missing or
                // unparsable value gives zero.
                value = TimeSpan.Parse(ParseStringValueByFlag(e, flag));
            }
            catch
            {
                value = new TimeSpan(0);
            }

            return value;
        }

        /// <summary>
        /// Trace: "/a:x /b" becomes the pieces "/a:x" and "/b", and then "/a:\"x\" /b " with a
        /// trailing separator. Any text before the first "/" is dropped. With no "/" at all,
        /// Substring receives -1 and throws, so the trimmed input is returned unchanged.
        /// </summary>
        public static string RefineNestedArguments(string commands)
        {
            string returnedCommands = commands.Trim();
            try
            {
                if (!string.IsNullOrEmpty(returnedCommands))
                {
                    IList<string> singleArguments = new List<string>();

                    int sIdx = 0, eIdx = 0;
                    while (eIdx > -1)
                    {
                        // Indexes are taken on the untrimmed commands, so the pieces are cut from
                        // the original string.
                        sIdx = commands.IndexOf(_ArgumentFlag, sIdx);
                        eIdx = commands.IndexOf(_ArgumentFlag, sIdx + 1);
                        string tmpString = commands.Substring(sIdx, (eIdx >= sIdx) ? eIdx - sIdx : commands.Length - sIdx).Trim();
                        tmpString = _AddMarksAroundValue(tmpString);
                        singleArguments.Add(tmpString);
                        sIdx = eIdx;
                    }

                    if (singleArguments.Count > 0)
                    {
                        returnedCommands = "";
                        foreach (string oneArgument in singleArguments)
                        {
                            returnedCommands += String.Format("{0}{1}", oneArgument, _ArgumentSeperator);
                        }
                    }
                }
            }
            catch { }

            return returnedCommands;
        }

        /// <summary>
        /// Splits at the first ":" and keeps it in the flag part, e.g. "/a:x" becomes "/a:\"x\"". A
        /// ":" at position 0 or no ":" leaves the argument unchanged.
        /// </summary>
        private static string _AddMarksAroundValue(string argument)
        {
            string refinedArgument = argument;
            try
            {
                int valueFlagIndex = argument.IndexOf(_ValueFlag);
                if (valueFlagIndex > 0)
                {
                    string argumentFlag = argument.Substring(0, valueFlagIndex + 1);
                    string argumentValue = argument.Substring(valueFlagIndex + 1, argument.Length - valueFlagIndex - 1);
                    refinedArgument = String.Format("{0}{1}{2}{3}", argumentFlag, _ValueMark, argumentValue, _ValueMark);
                }
            }
            catch { }

            return refinedArgument;
        }

        /// <summary>
        /// Delimiters shared by the parsing methods above: "/" starts an option, ":" separates name
        /// from value, "\"" quotes values, and " " joins rebuilt arguments.
        /// </summary>
        private static string _ArgumentFlag
        {
            get { return "/"; }
        }
        private static string _ValueFlag
        {
            get { return ":"; }
        }
        private static string _ValueMark
        {
            get { return "\""; }
        }
        private static string _ArgumentSeperator
        {
            get { return " "; }
        }
    }
}
