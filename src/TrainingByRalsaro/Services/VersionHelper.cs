/*
 * Parses dotted version strings into four integer fields and decides whether the running app
 * version is obsolete against a per-platform list of compatible versions.
 * CurrentAppVersionIsObsolete takes the first company record and picks the compatibility entry
 * matching Device.RuntimePlatform. It parses that entry's version strings with
 * GetVersionInformation and passes them, with the app version, to VersionIsLower, which compares
 * field by field through CompareVersions. AppVersion has to be set before the check, since an
 * unset value parses to 0.0.0.0. The computed result is also written to the static
 * IsObsoleteVersion.
 */
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace TrainingByRalsaro.Services
{
    public static class VersionHelper
    {
        public static string AppVersion { get; set; }
        public static string CurrentWebServiceVersion { get; set; }
        public static string OnlineWebServiceVersion { get; set; }

        /// <summary>
        /// Written by CurrentAppVersionIsObsolete only when it gets past its early returns; a
        /// missing company record or compatibility list leaves the previous value in place.
        /// </summary>
        public static bool IsObsoleteVersion { get; set; }

        /// <summary>
        /// Matched against Device.RuntimePlatform; any other runtime platform finds no
        /// compatibility entry.
        /// </summary>
        public enum MobileAppPlatform
        {
            Android,
            UWP,
            iOS
        }

        public static VersionInformation GetMobileAppVersionInformation()
        {
            return GetVersionInformation(AppVersion);
        }

        /// <summary>
        /// Fills Major, Minor, Build and Revision from the first four dot-separated fields; extra
        /// fields are ignored and missing ones stay 0, so "2.5" gives 2.5.0.0. A null or empty
        /// string returns all zeros. A non-numeric field throws inside the loop, is reported
        /// through IGoogleAnalyticsHelper, and keeps only the fields parsed before it: "3.x.1"
        /// yields 3.0.0.0.
        /// </summary>
        public static VersionInformation GetVersionInformation(string version)
        {
            var versionInformation = new VersionInformation();
            try
            {
                if (string.IsNullOrEmpty(version))
                    return versionInformation;

                var versionSplitted = version.Split('.');
                for (int indexOfVersion = 0; indexOfVersion < versionSplitted.Length; indexOfVersion++)
                {
                    var versionField = versionSplitted[indexOfVersion];
                    switch (indexOfVersion)
                    {
                        case 0:
                            versionInformation.Major = int.Parse(versionField);
                            break;

                        case 1:
                            versionInformation.Minor = int.Parse(versionField);
                            break;
                        case 2:
                            versionInformation.Build = int.Parse(versionField);
                            break;
                        case 3:
                            versionInformation.Revision = int.Parse(versionField);
                            break;
                        default:
                            break;
                    }
                }
                    
            }
            catch (System.Exception e)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(e,false);
            }
            return versionInformation;
        }

        /// <summary>
        /// Only the first company record is consulted; when the list is null or empty it returns
        /// false.
        /// </summary>
        public static bool CurrentAppVersionIsObsolete(List<CompanyInfoModel> listCompanyInfo)
        {
            if (listCompanyInfo == null || listCompanyInfo.Count == 0)
                return false;
            
            var companyInfo = listCompanyInfo.FirstOrDefault();
            List<MobileAppCompatibility> listAppCompatibility = companyInfo.MobileAppCompatibilities;
            var currentAppVersionInformation = GetMobileAppVersionInformation();
            
            var isObsoleteVersion = false;
            MobileAppCompatibility appCompatibilityOfCurrentPlatform = null;

            if (listAppCompatibility == null || listAppCompatibility.Count == 0)
                return false;

            // Runtime platforms other than these three hit the default branch, leave the entry
            // null and so report not obsolete.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    appCompatibilityOfCurrentPlatform = listAppCompatibility
                        .FirstOrDefault(o => o.MobileAppPlatform == VersionHelper.MobileAppPlatform.iOS);
                    break;
                case Device.Android:
                    appCompatibilityOfCurrentPlatform = listAppCompatibility
                        .FirstOrDefault(o => o.MobileAppPlatform == VersionHelper.MobileAppPlatform.Android);
                    break;
                case Device.UWP:
                    appCompatibilityOfCurrentPlatform = listAppCompatibility
                        .FirstOrDefault(o => o.MobileAppPlatform == VersionHelper.MobileAppPlatform.UWP);
                    break;
                default:
                    break;
            }


            if (appCompatibilityOfCurrentPlatform != null)
            {
                List<VersionInformation> versionInformations = new List<VersionInformation>();
                // A malformed version string still yields a partly filled entry rather than being
                // skipped.
                foreach (var versionString in appCompatibilityOfCurrentPlatform.ListOfMobileAppCompatibilityVersion)
                {
                    versionInformations.Add(GetVersionInformation(versionString));
                }


                isObsoleteVersion = VersionIsLower(versionInformations,
                    currentAppVersionInformation);
            }

            IsObsoleteVersion = isObsoleteVersion;
            return isObsoleteVersion;
        }

        /// <summary>
        /// Determine if a version is below the min version
        /// we cannot add or subtract with float numbers because 1.2.3.4 = 1.02.03.04
        /// So we have to decode the format MAJOR.MINOR.BUILD.REVISION
        /// </summary>
        private static bool VersionIsLower(List<VersionInformation> versionInformations,
            VersionInformation versionToCompare)
        {
            // An empty list imposes no constraint, so nothing counts as obsolete.
            if (versionInformations == null || versionInformations.Count == 0) return false;
            // Ascending order over all four fields puts the highest allowed version last, where
            // the check below reads it.
            var sortedList = versionInformations
                .OrderBy(o => o.Major)
                .ThenBy(o => o.Minor)
                .ThenBy(o => o.Build)
                .ThenBy(o => o.Revision)
                .ToList();

            double versionToCompareDigit = GetVersionConcatened(versionToCompare);

            var digitList
                = sortedList
                    .Select(o => GetVersionConcatened(o));

            var isObsoleteVersion = !sortedList.Any(o => CompareVersions(o, versionToCompare) == 0);

            if (isObsoleteVersion)
            {
                var maxVersionInList = sortedList.LastOrDefault();
                if (CompareVersions(maxVersionInList, versionToCompare) <= 0)
                {
                    isObsoleteVersion = false;
                }
            }

            return isObsoleteVersion;
        }

        private static int CompareVersions(VersionInformation first, VersionInformation second)
        {
            if (first.Major != second.Major) return first.Major.CompareTo(second.Major);
            if (first.Minor != second.Minor) return first.Minor.CompareTo(second.Minor);
            if (first.Build != second.Build) return first.Build.CompareTo(second.Build);
            return first.Revision.CompareTo(second.Revision);
        }

        private static double GetVersionConcatened(VersionInformation versionInformation)
        {
            string GetFormattedValue(int value)
            {
                string formatString = "0000000";
                var digitString = value.ToString();
                if (digitString.Length < formatString.Length)
                {
                    digitString = formatString.Substring(0, formatString.Length - digitString.Length) + digitString;
                }

                return digitString;
            }

            var digitMajorString = GetFormattedValue(versionInformation.Major);
            var digitMinorString = GetFormattedValue(versionInformation.Minor);
            var digitBuildString = GetFormattedValue(versionInformation.Build);
            var digitRevisionString = GetFormattedValue(versionInformation.Revision);

            var versionConcatenedString = digitMajorString
                                          + digitMinorString +
                                          digitBuildString +
                                          digitRevisionString;

            double finalDigit = 0;
            if (double.TryParse(versionConcatenedString, out finalDigit))
            {
                return finalDigit;
            }

            return 0;
        }

        /// <summary>
        /// Uses the parsed version as the only allowed entry, so the result is true only when
        /// versionToCompare differs from version and is below it: ("1.2", "1.3") gives true, while
        /// ("1.3", "1.3") and ("1.4", "1.3") give false.
        /// </summary>
        public static bool VersionIsLower(string versionToCompare, string version)
        {
            var mobileAppVersion = GetVersionInformation(version);

            var apiVersion = GetVersionInformation(versionToCompare);

            return VersionIsLower(new List<VersionInformation>() {mobileAppVersion}, apiVersion);
        }
    }

    /// <summary>
    /// Allowed app versions for one platform, kept as raw dotted strings that GetVersionInformation
    /// parses.
    /// </summary>
    public class MobileAppCompatibility
    {
        public VersionHelper.MobileAppPlatform MobileAppPlatform { get; set; }
        public List<string> ListOfMobileAppCompatibilityVersion { get; set; }
        public string WebServiceVersion { get; set; }
    }

    /// <summary>
    /// Each field stays 0 when the parsed string does not supply it.
    /// </summary>
    public class VersionInformation
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }
}
