/*
 * Serialized version record holding the version numbers, build timestamp and build machine name as
 * public fields that can be edited in the inspector; GameVersion loads one of these from
 * Resources. It implements IVersion read-only and IModifyableVersion read-write explicitly, and
 * both forward to the same fields. Since Commit is empty, writes through the interface take effect
 * on the fields at once.
 */
using System;
using UnityEngine;

namespace VALTERO.Versioning
{
    [CreateAssetMenu(menuName = "VALTERO/Versioning/Version Asset", fileName = "Version")]
    public class VersionAsset : ScriptableObject, IVersion, IModifyableVersion
    {
        public uint MajorVersion;
        public uint MinorVersion;
        public uint PatchVersion;
        public uint BuildVersion;
        /// <summary>
        /// Decoded with DateTime.FromBinary in GetExtendedName, so it should hold a value made by
        /// DateTime.ToBinary.
        /// </summary>
        public long BuildDateUTC;
        public string BuildMachine = string.Empty;

        uint IVersion.MajorVersion { get { return MajorVersion; } }
        uint IVersion.MinorVersion { get { return MinorVersion; } }
        uint IVersion.PatchVersion { get { return PatchVersion; } }
        uint IVersion.BuildVersion { get { return BuildVersion; } }
        long IVersion.BuildDateUTC { get { return BuildDateUTC; } }
        string IVersion.BuildMachine { get { return BuildMachine; } }

        /// <summary>
        /// Each setter writes straight into the serialized field, so the change is visible through
        /// IVersion immediately.
        /// </summary>
        uint IModifyableVersion.MajorVersion { get { return MajorVersion; } set { MajorVersion = value; } }
        uint IModifyableVersion.MinorVersion { get { return MinorVersion; } set { MinorVersion = value; } }
        uint IModifyableVersion.PatchVersion { get { return PatchVersion; } set { PatchVersion = value; } }
        uint IModifyableVersion.BuildVersion { get { return BuildVersion; } set { BuildVersion = value; } }
        long IModifyableVersion.BuildDateUTC { get { return BuildDateUTC; } set { BuildDateUTC = value; } }
        string IModifyableVersion.BuildMachine { get { return BuildMachine; } set { BuildMachine = value; } }

        void IModifyableVersion.Commit()
        {
            // Not used in scriptable version
        }
    }
}
