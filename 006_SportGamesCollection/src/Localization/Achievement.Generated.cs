/*
 * Holds the achievement text keys as string fields, so callers name a key through a checked C#
 * member rather than typing the literal. Each value is the dotted path of the classes that contain
 * the field, below Terms, followed by the field name. For example,
 * Terms.Achievement.WG.Title.ID003 holds "Achievement.WG.Title.ID003". The classes only nest and
 * have no methods. Static readonly fields are set before any of them is first read, so no call
 * order is needed. Terms, Achievement, SG and WG are partial, and the UI keys add a sibling class
 * under the same Terms.
 */
using VALTERO.Localization;

namespace SportGamesCollection.Localization
{
    public static partial class Terms 
    {
        public static partial class Achievement
        {
            public static partial class SG
            {
                /// <summary>
                /// Description keys for SG, running from ID000 through ID017 with no gaps, which
                /// makes eighteen entries. Desc is not partial, so every one of its keys has to be
                /// declared here.
                /// </summary>
                public static class Desc 
                {
                    /// <summary>
                    /// These are static readonly fields rather than const. Callers read the value
                    /// at run time, so changing a string here reaches code in other assemblies
                    /// without recompiling them, whereas a const would be copied into each caller.
                    /// </summary>
                    public static readonly string ID000 = "Achievement.SG.Desc.ID000";
                    public static readonly string ID001 = "Achievement.SG.Desc.ID001";
                    public static readonly string ID002 = "Achievement.SG.Desc.ID002";
                    public static readonly string ID003 = "Achievement.SG.Desc.ID003";
                    public static readonly string ID004 = "Achievement.SG.Desc.ID004";
                    public static readonly string ID005 = "Achievement.SG.Desc.ID005";
                    public static readonly string ID006 = "Achievement.SG.Desc.ID006";
                    public static readonly string ID007 = "Achievement.SG.Desc.ID007";
                    public static readonly string ID008 = "Achievement.SG.Desc.ID008";
                    public static readonly string ID009 = "Achievement.SG.Desc.ID009";
                    public static readonly string ID010 = "Achievement.SG.Desc.ID010";
                    public static readonly string ID011 = "Achievement.SG.Desc.ID011";
                    public static readonly string ID012 = "Achievement.SG.Desc.ID012";
                    public static readonly string ID013 = "Achievement.SG.Desc.ID013";
                    public static readonly string ID014 = "Achievement.SG.Desc.ID014";
                    public static readonly string ID015 = "Achievement.SG.Desc.ID015";
                    public static readonly string ID016 = "Achievement.SG.Desc.ID016";
                    public static readonly string ID017 = "Achievement.SG.Desc.ID017";
                }
                /// <summary>
                /// Title keys for SG. The numbered run holds ID000 to ID007 and ID009 to ID017, and
                /// the remaining entry is the field _008 declared first. That gives eighteen
                /// entries, the same as Desc.
                /// </summary>
                public static class Title 
                {
                    /// <summary>
                    /// A C# identifier cannot start with a digit, so the name needs the leading
                    /// underscore. The underscore is not part of the key, and this key segment is
                    /// "008" without the "ID" prefix that the other entries carry.
                    /// </summary>
                    public static readonly string _008 = "Achievement.SG.Title.008";
                    public static readonly string ID000 = "Achievement.SG.Title.ID000";
                    public static readonly string ID001 = "Achievement.SG.Title.ID001";
                    public static readonly string ID002 = "Achievement.SG.Title.ID002";
                    public static readonly string ID003 = "Achievement.SG.Title.ID003";
                    public static readonly string ID004 = "Achievement.SG.Title.ID004";
                    public static readonly string ID005 = "Achievement.SG.Title.ID005";
                    public static readonly string ID006 = "Achievement.SG.Title.ID006";
                    public static readonly string ID007 = "Achievement.SG.Title.ID007";
                    public static readonly string ID009 = "Achievement.SG.Title.ID009";
                    public static readonly string ID010 = "Achievement.SG.Title.ID010";
                    public static readonly string ID011 = "Achievement.SG.Title.ID011";
                    public static readonly string ID012 = "Achievement.SG.Title.ID012";
                    public static readonly string ID013 = "Achievement.SG.Title.ID013";
                    public static readonly string ID014 = "Achievement.SG.Title.ID014";
                    public static readonly string ID015 = "Achievement.SG.Title.ID015";
                    public static readonly string ID016 = "Achievement.SG.Title.ID016";
                    public static readonly string ID017 = "Achievement.SG.Title.ID017";
                }
            }

            public static partial class WG
            {
                /// <summary>
                /// Description keys for WG, running from ID000 through ID016 with no gaps. That is
                /// seventeen entries, one fewer than SG.Desc.
                /// </summary>
                public static class Desc 
                {
                    public static readonly string ID000 = "Achievement.WG.Desc.ID000";
                    public static readonly string ID001 = "Achievement.WG.Desc.ID001";
                    public static readonly string ID002 = "Achievement.WG.Desc.ID002";
                    public static readonly string ID003 = "Achievement.WG.Desc.ID003";
                    public static readonly string ID004 = "Achievement.WG.Desc.ID004";
                    public static readonly string ID005 = "Achievement.WG.Desc.ID005";
                    public static readonly string ID006 = "Achievement.WG.Desc.ID006";
                    public static readonly string ID007 = "Achievement.WG.Desc.ID007";
                    public static readonly string ID008 = "Achievement.WG.Desc.ID008";
                    public static readonly string ID009 = "Achievement.WG.Desc.ID009";
                    public static readonly string ID010 = "Achievement.WG.Desc.ID010";
                    public static readonly string ID011 = "Achievement.WG.Desc.ID011";
                    public static readonly string ID012 = "Achievement.WG.Desc.ID012";
                    public static readonly string ID013 = "Achievement.WG.Desc.ID013";
                    public static readonly string ID014 = "Achievement.WG.Desc.ID014";
                    public static readonly string ID015 = "Achievement.WG.Desc.ID015";
                    public static readonly string ID016 = "Achievement.WG.Desc.ID016";
                }
                /// <summary>
                /// Title keys for WG, matching the Desc set above one to one. For any index n from
                /// 000 to 016, both Desc.IDn and Title.IDn exist, and their keys differ only in the
                /// Desc or Title segment, for example "Achievement.WG.Desc.ID016" and
                /// "Achievement.WG.Title.ID016".
                /// </summary>
                public static class Title 
                {
                    public static readonly string ID000 = "Achievement.WG.Title.ID000";
                    public static readonly string ID001 = "Achievement.WG.Title.ID001";
                    public static readonly string ID002 = "Achievement.WG.Title.ID002";
                    public static readonly string ID003 = "Achievement.WG.Title.ID003";
                    public static readonly string ID004 = "Achievement.WG.Title.ID004";
                    public static readonly string ID005 = "Achievement.WG.Title.ID005";
                    public static readonly string ID006 = "Achievement.WG.Title.ID006";
                    public static readonly string ID007 = "Achievement.WG.Title.ID007";
                    public static readonly string ID008 = "Achievement.WG.Title.ID008";
                    public static readonly string ID009 = "Achievement.WG.Title.ID009";
                    public static readonly string ID010 = "Achievement.WG.Title.ID010";
                    public static readonly string ID011 = "Achievement.WG.Title.ID011";
                    public static readonly string ID012 = "Achievement.WG.Title.ID012";
                    public static readonly string ID013 = "Achievement.WG.Title.ID013";
                    public static readonly string ID014 = "Achievement.WG.Title.ID014";
                    public static readonly string ID015 = "Achievement.WG.Title.ID015";
                    public static readonly string ID016 = "Achievement.WG.Title.ID016";
                }
            }
        }
    }
}
