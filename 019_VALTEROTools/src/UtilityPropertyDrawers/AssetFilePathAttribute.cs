/*
 * Unity property attribute carrying a title and a file extension for a property drawer to read.
 */
using UnityEngine;

namespace VALTERO.Tools.UtilityPropertyDrawers
{
    public class AssetFilePathAttribute : PropertyAttribute
    {
        public string Title;
        public string Extension;
    }
}
