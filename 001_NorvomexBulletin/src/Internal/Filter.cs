/*
 * Decides whether a bulletin applies to the running app by checking five scopes: app and OS
 * version ranges, app channel names, OS language names and OS region numbers. Every scope must
 * match, and a scope that is null or empty matches anything, so a Filter with no entries accepts
 * every client. VersionScope holds one inclusive range whose open ends are empty strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvomex.Bulletin.Internal
{
    [XmlType("Filter")]
    public class Filter
    {
        #region Constructoring
        public Filter()
        {
            this.AppVersionScopes = new List<VersionScope>();
            this.AppChannelScope = new List<string>();
            this.OSVersionScopes = new List<VersionScope>();
            this.OSLanguageScope = new List<string>();
            this.OSRegionScope = new List<int>();
        }
        #endregion
        #region Properties
        [XmlArray(ElementName = "AppVersionScopes", IsNullable = false)]
        [XmlArrayItem(ElementName = "VersionScope", IsNullable = false)]
        public List<VersionScope> AppVersionScopes { get; set; }
        [XmlArray(ElementName = "AppChannelScope", IsNullable = false)]
        [XmlArrayItem(ElementName = "Channel", IsNullable = false)]
        public List<string> AppChannelScope { get; set; }
        [XmlArray(ElementName = "OSVersionScopes", IsNullable = false)]
        [XmlArrayItem(ElementName = "VersionScope", IsNullable = false)]
        public List<VersionScope> OSVersionScopes { get; set; }
        [XmlArray(ElementName = "OSLanguageScope", IsNullable = false)]
        [XmlArrayItem(ElementName = "Language", IsNullable = false)]
        public List<string> OSLanguageScope { get; set; }
        [XmlArray(ElementName = "OSRegionScope", IsNullable = false)]
        [XmlArrayItem(ElementName = "Region", IsNullable = false)]
        public List<int> OSRegionScope { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Stops at the first scope that fails. Example: with AppChannelScope ["beta"] and
        /// everything else empty, channel "Beta" matches on any version, language and region, but
        /// "stable" does not.
        /// </summary>
        public bool IsMatched(string appVersion, string osVersion, string appChannel, string osLanguage, int osRegion)
        {
            return IsVersionMatched(appVersion, this.AppVersionScopes) &&
                IsVersionMatched(osVersion, this.OSVersionScopes) &&
                IsNameMatched(appChannel, this.AppChannelScope) &&
                IsNameMatched(osLanguage, this.OSLanguageScope) &&
                IsNumberMatched(osRegion, this.OSRegionScope);
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// A version matches when it falls in at least one listed range; the ranges are
        /// alternatives and are not intersected.
        /// </summary>
        private bool IsVersionMatched(string version, List<VersionScope> versionScopes)
        {
            bool result = false;
            if (null == versionScopes || versionScopes.Count == 0)
            {
                result = true;
            }
            else
            {
                foreach (VersionScope scope in versionScopes)
                {
                    if (scope.IsMatched(version))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same empty-means-any rule as versions; otherwise the name must equal one
        /// listed entry.
        /// </summary>
        private bool IsNameMatched(string name, List<string> nameScope)
        {
            bool result = false;
            if (null == nameScope || nameScope.Count == 0)
            {
                result = true;
            }
            else
            {
                foreach (string scope in nameScope)
                {
                    // Comparison ignores case, so "EN-us" matches "en-US".
                    if (string.Compare(scope, name, true) == 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        private bool IsNumberMatched(int number, List<int> numberScope)
        {
            bool result = false;
            if (null == numberScope || numberScope.Count == 0)
            {
                result = true;
            }
            else
            {
                // Checks exact membership of the integer; regions are never treated as ranges.
                result = numberScope.Contains(number);
            }
            return result;
        }
        #endregion
    }
    [XmlType("VersionScope")]
    public class VersionScope
    {
        public VersionScope()
        {
            this.Maximum = string.Empty;
            this.Minimum = string.Empty;
        }
        /// <summary>
        /// An empty string means the range has no upper end; Minimum below works the same way for
        /// the lower end.
        /// </summary>
        [XmlAttribute(AttributeName = "maximum")]
        public string Maximum { get; set; }
        [XmlAttribute(AttributeName = "minimum")]
        public string Minimum { get; set; }

        /// <summary>
        /// Bounds are inclusive and are parsed with System.Version on each call. The current
        /// version is parsed before the bounds are tested, so a null or unparsable version returns
        /// false even for a range with no bounds, and an unparsable bound also returns false.
        /// Example: minimum "1.2" and maximum "2.0" accept "1.5.3" and "2.0" but reject "1.1".
        /// </summary>
        public bool IsMatched(string version)
        {
            bool result = false;
            try
            {
                Version max = string.IsNullOrEmpty(this.Maximum) ? null : new Version(this.Maximum);
                Version min = string.IsNullOrEmpty(this.Minimum) ? null : new Version(this.Minimum);
                Version cur = new Version(version);

                if (null == max && null == min)
                {
                    result = true;
                }
                else
                    if (null == max && null != min)
                    {
                        result = (cur.CompareTo(min) >= 0);
                    }
                    else
                        if (null != max && null == min)
                        {
                            result = (cur.CompareTo(max) <= 0);
                        }
                        else
                            if (null != max && null != min)
                            {
                                result = (cur.CompareTo(min) >= 0 && !(cur.CompareTo(max) > 0));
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
