/*
 * Formats any IVersion as text: "major.minor.patch", then GetName adds " r" and the build number,
 * and GetExtendedName appends build time, build machine, Unity version and graphics API. For 1.2.3
 * build 45 the results are "1.2.3" and "1.2.3 r45".
 */
using System;
using UnityEngine;

namespace VALTERO.Versioning
{
    public static class VersionExtensions
    {
        public static string GetSimpleName(this IVersion version)
        {
            return string.Format("{0}.{1}.{2}",
                version.MajorVersion, version.MinorVersion, version.PatchVersion);
        }

        public static string GetName(this IVersion version)
        {
            return string.Format("{0}.{1}.{2} r{3}",
                version.MajorVersion, version.MinorVersion, version.PatchVersion, version.BuildVersion);
        }

        public static string GetExtendedName(this IVersion version)
        {
            // ToLocalTime makes the shown build time depend on the player's time zone.
            return string.Format("{0} {1:R} @ {2} Engine {3} {4}",
                version.GetName(), DateTime.FromBinary(version.BuildDateUTC).ToLocalTime(), version.BuildMachine,
                Application.unityVersion, SystemInfo.graphicsDeviceVersion);
        }
    }
}
