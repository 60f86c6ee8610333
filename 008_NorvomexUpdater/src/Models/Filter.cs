/*
 * Decides whether a rule applies to the local machine by testing an app version, OS version,
 * channel, language and region against optional scopes read from XML. IsMatched combines five
 * checks with AND, and a scope list that is null or empty matches anything, so a Filter with no
 * scopes accepts every input. A version list matches when any one VersionScope accepts the
 * version, a name list matches when it holds the value once both are trimmed and lower-cased, and
 * the region must equal a listed integer. Each check turns exceptions into false, so bad input
 * makes the filter reject instead of throw.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvomex.Updater.Models
{
    [XmlType(@"Filter")]
    public class Filter
    {
        /// <summary>
        /// A null or empty list puts no limit on the app version; otherwise the version must fall
        /// inside at least one scope.
        /// </summary>
        [XmlArray(@"AppVersionScopes", IsNullable = false)]
        [
            XmlArrayItem(@"VersionScope", IsNullable = false)
        ]
        public List<VersionScope> AppVersionScopes { get; set; }

        [XmlArray(@"OSVersionScopes", IsNullable = false)]
        [
            XmlArrayItem(@"VersionScope", IsNullable = false)
        ]
        public List<VersionScope> OSVersionScopes { get; set; }

        /// <summary>
        /// Channel names are compared trimmed and lower-cased, so " Beta " in the file matches
        /// "beta" from the caller.
        /// </summary>
        [XmlArray(@"AppChannelScope", IsNullable = false)]
        [
            XmlArrayItem(@"Channel", IsNullable = false)
        ]
        public List<string> AppChannelScope { get; set; }

        [XmlArray(@"OSLanguageScope", IsNullable = false)]
        [
            XmlArrayItem(@"Language", IsNullable = false)
        ]
        public List<string> OSLanguageScope { get; set; }

        /// <summary>
        /// Region codes get no normalisation and must equal a listed integer exactly.
        /// </summary>
        [XmlArray(@"OSRegionScope", IsNullable = false)]
        [
            XmlArrayItem(@"Region", IsNullable = false)
        ]
        public List<int> OSRegionScope { get; set; }


        /// <summary>
        /// The &amp;&amp; chain stops at the first failing check, so after a channel mismatch the
        /// language and region checks never run.
        /// </summary>
        public bool IsMatched(string appVersion, string osVersion, string appChannel, string osLanguage, int osRegion)
        {
            bool result = false;

            try
            {
                result = _IsVersionMatched(appVersion, AppVersionScopes) && _IsVersionMatched(osVersion, OSVersionScopes) && _IsNameMatched(appChannel, AppChannelScope) && _IsNameMatched(osLanguage, OSLanguageScope) && _IsNumberMatched(osRegion, OSRegionScope);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns true for a null or empty list, otherwise true at the first scope that accepts
        /// the version; a version that no scope accepts, or that cannot be parsed, gives false.
        /// </summary>
        private bool _IsVersionMatched(string version, List<VersionScope> versionScopes)
        {
            bool result = false;

            try
            {
                if (versionScopes == null || versionScopes.Count == 0)
                {
                    result = true;
                }
                else
                {
                    foreach (VersionScope versionScope in versionScopes)
                    {
                        if (versionScope.IsMatched(version))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
        
        private bool _IsNameMatched(string name,List<string> nameScope )
        {
            bool result = false;

            try
            {
                if (nameScope == null || nameScope.Count == 0)
                {
                    result = true;
                }
                else
                {
                    foreach (string each in nameScope)
                    {
                        // ToLower uses the current culture; a null name or a null list entry
                        // throws here, and the catch turns that into false.
                        if (each.Trim().ToLower().CompareTo(name.Trim().ToLower()) == 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A null or empty list matches any region; otherwise List.Contains does an exact equality
        /// test.
        /// </summary>
        private bool _IsNumberMatched(int number, List<int> numberScope)
        {
            bool result = false;

            try
            {
                if (numberScope == null || numberScope.Count == 0)
                {
                    result = true;
                }
                else
                {
                    result = numberScope.Contains(number);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Inclusive range of System.Version values with both bounds optional, kept as strings so they
    /// map straight to XML attributes.
    /// </summary>
    [XmlType(@"VersionScope")]
    public class VersionScope
    {
        [XmlAttribute(@"maximum")]
        public string Maximum { get; set; }

        [XmlAttribute(@"minimum")]
        public string Minimum { get; set; }

        public bool IsMatched(string version)
        {
            bool result = false;

            try
            {
                // A missing or empty bound means that side is open; a bound that Version cannot
                // parse, such as "1" with no minor part, throws, and the scope then rejects every
                // version.
                Version maxVersion = string.IsNullOrEmpty(Maximum) ? null : new Version(Maximum);

                Version minVersion = string.IsNullOrEmpty(Minimum) ? null : new Version(Minimum);

                // Parsed even when both bounds are open, so an unparseable version fails even a
                // scope with no bounds.
                Version curVersion = new Version(version);



                if (maxVersion == null && minVersion == null)
                {
                    result = true;
                }
                else if (maxVersion == null && minVersion != null)
                {
                    result = curVersion.CompareTo(minVersion) >= 0;
                }
                else if (maxVersion != null && minVersion == null)
                {
                    result = curVersion.CompareTo(maxVersion) <= 0;
                }
                else if (maxVersion != null && minVersion != null)
                {
                    // Both ends are inclusive under Version ordering: with minimum "1.2" and
                    // maximum "2.0", "1.5.3" and "2.0" match, but "2.0.1" does not, because a
                    // missing build number sorts below any given one.
                    result = curVersion.CompareTo(minVersion) >= 0 && curVersion.CompareTo(maxVersion) <= 0;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }

}
