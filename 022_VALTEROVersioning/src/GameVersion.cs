/*
 * Loads a VersionAsset named "version" from Resources on first access and exposes its build
 * number, its formatted names and the asset itself through static properties. Two flags guard two
 * caches: the loaded asset, and the pair of formatted name strings, so names are formatted once
 * and then reused. Setting AdditionalSuffix clears the name cache and rebuilds it at once,
 * appending the suffix to the extended name only. InvalidateCache clears both flags, so the next
 * read reloads the asset and reformats the names.
 */
using UnityEngine;

namespace VALTERO.Versioning
{
    public static class GameVersion
    {
        static string mAdditionalSuffix = string.Empty;

        static bool IsVersionLoaded = false;
        static bool IsVersionNameCached = false;

        static VersionAsset mVersion;
        static string mCachedVersionName;
        static string mCachedVersionNameExtended;

        static void EnsureVersionLoaded()
        {
            if (IsVersionLoaded)
                return;

            // Resources.Load returns null when no asset of this type sits under that name.
            mVersion = Resources.Load<VersionAsset>("version");

            // IsVersionLoaded stays false after this throw, so every later access retries the load
            // and throws again.
            if (mVersion == null)
                throw new System.InvalidOperationException("No version data present in the Resources folder!");

            IsVersionLoaded = true;
        }

        static void EnsureVersionNameCached()
        {
            if (IsVersionNameCached)
                return;
            EnsureVersionLoaded();

            mCachedVersionName = mVersion.GetName();
            // With suffix "Steam" the extended name ends in " Steam"; a null or empty suffix adds
            // nothing, and the short name never carries it.
            mCachedVersionNameExtended = mVersion.GetExtendedName() + (!string.IsNullOrEmpty(mAdditionalSuffix) ? ' ' + mAdditionalSuffix : string.Empty);

            IsVersionNameCached = true;
        }

        public static uint Version
        {
            get
            {
                EnsureVersionLoaded();
                return mVersion.BuildVersion;
            }
        }

        public static string VersionName { get { EnsureVersionNameCached(); return mCachedVersionName; } }
        public static string VersionNameExtended { get { EnsureVersionNameCached(); return mCachedVersionNameExtended; } }

        public static VersionAsset FullVersion
        {
            get
            {
                EnsureVersionLoaded();
                return mVersion;
            }
        }

        /// <summary>
        /// A build number of 0 is read as a development build; this also triggers the asset load.
        /// </summary>
        public static bool IsDevelopmentVersion { get { return Version == 0; } }

        public static string AdditionalSuffix
        {
            get { return mAdditionalSuffix; }
            set
            {
                mAdditionalSuffix = value;
                IsVersionNameCached = false;

                // Rebuilding right away means this setter throws if the version asset can't be
                // loaded.
                EnsureVersionNameCached();
            }
        }

        /// <summary>
        /// Marks the names as those of the Steam build.
        /// </summary>
        public static void SetSteamVersionSuffix()
        {
            AdditionalSuffix = "Steam";
        }

        public static void InvalidateCache()
        {
            IsVersionLoaded = IsVersionNameCached = false;
        }
    }
}
