/*
 * Provides a cheat menu pane that lists the tweakable values from a DirectTweakablesProvider as a
 * foldable tree of editable rows. On the first OnOpen, each tweakable becomes a MenuOption
 * subclass chosen from its read-only flag and value type. The option is built through a reflected
 * three-argument constructor and filed into nested FoldableMenu nodes by the dot-separated prefix
 * of its name. Once every option exists, options whose attribute names a DependsOnFlag are linked
 * to the option with that path, which hides them while the flag reads false. Each OnGUI frame then
 * walks the tree, reading and writing values through ITweakableValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using VALTERO.Tweaking;

namespace VALTERO.CheatMenu.Tweaking
{
    public class TweakingPane : ICheatMenuPane
    {
        #region Nested type: FoldableMenu

        private class FoldableMenu
        {
            /// <summary>
            /// Shared by every node: a 25 pixel left margin, so each open level is drawn further
            /// right than its parent.
            /// </summary>
            private static GUIStyle IndentStyle = new GUIStyle {margin = new RectOffset(25, 0, 0, 0)};

            private bool isOpen;
            private string name;
            /// <summary>
            /// Options and submenus keep insertion order, which is also the order they are drawn
            /// in.
            /// </summary>
            private List<MenuOption> options = new List<MenuOption>();
            private List<FoldableMenu> subMenus = new List<FoldableMenu>();

            public FoldableMenu(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Walks or creates one submenu per dot-separated segment of path, then adds option to
            /// the last node reached. Empty segments are skipped, so an empty path leaves the
            /// option on rootMenu itself and "Audio..Music" is filed the same as "Audio.Music".
            /// </summary>
            public static void OrganizeMenuOption(FoldableMenu rootMenu, string path, MenuOption option)
            {
                string[] parts = path.Split('.');
                foreach (var part in parts)
                {
                    if (string.IsNullOrEmpty(part))
                        continue;

                    rootMenu = rootMenu.GetSubMenu(part);
                }

                rootMenu.AddOption(option);
            }

            /// <summary>
            /// Find-or-create by exact name using a linear search, so options with the same prefix
            /// share one node.
            /// </summary>
            public FoldableMenu GetSubMenu(string subMenuName)
            {
                FoldableMenu subMenu = subMenus.Find(x => x.name == subMenuName);
                if (subMenu == null)
                {
                    subMenu = new FoldableMenu(subMenuName);
                    subMenus.Add(subMenu);
                }

                return subMenu;
            }

            public void AddOption(MenuOption option)
            {
                options.Add(option);
            }

            public void OnGUI()
            {
                // The toggle's state is the fold state. The root node is drawn the same way, so
                // the whole tree starts collapsed under a "Root" toggle.
                isOpen = GUILayout.Toggle(isOpen, name);

                if (isOpen)
                {
                    GUILayout.BeginVertical(IndentStyle);

                    // Submenus are drawn before this node's own options.
                    foreach (var menu in subMenus)
                    {
                        menu.OnGUI();
                    }

                    foreach (var option in options)
                    {
                        // Options whose dependency flag reads false are hidden rather than greyed
                        // out.
                        if (!option.IsEnabled)
                            continue;

                        option.OnGUI();
                    }

                    GUILayout.EndVertical();
                }
            }
        }

        #endregion

        #region Nested type: IValueResolver

        /// <summary>
        /// Maps a full option path to its MenuOption; used to link DependsOnFlag references.
        /// </summary>
        private interface IValueResolver
        {
            MenuOption Find(string path);
        }

        #endregion

        #region Nested type: MenuOption

        /// <summary>
        /// Base for one row of the tree: holds the full dot-separated path, the tweakable's
        /// attribute and an optional flag option it depends on. Subclasses supply the value text,
        /// the raw value and the editing control.
        /// </summary>
        private abstract class MenuOption
        {
            protected TweakableItemAttribute attribute;
            private MenuOption dependentOnItem;
            private string name;
            private string path;

            public MenuOption(string path, TweakableItemAttribute attribute)
            {
                this.path = path;
                this.attribute = attribute;

                // Get the final component of the path for the name.
                int lastIndex = path.LastIndexOf('.');
                if (lastIndex >= 0)
                {
                    name = path.Substring(lastIndex + 1);
                }
                else
                {
                    name = path;
                }
            }

            public string Path
            {
                get { return path; }
            }

            public string Name
            {
                get { return name; }
            }

            public bool IsEnabled
            {
                // With no dependency the row is shown. Otherwise the flag option's raw value is
                // cast to bool, and a null value hides the row, so the flag has to be a bool
                // tweakable.
                get
                {
                    if (dependentOnItem == null)
                        return true;

                    object value = dependentOnItem.RawValue;
                    if (value != null)
                        return (bool) value;

                    return false;
                }
            }

            public virtual object RawValue
            {
                get { return null; }
            }

            public virtual string Value
            {
                get { return string.Empty; }
            }

            /// <summary>
            /// Has to run after every option exists. DependsOnFlag is matched against full paths;
            /// when no option matches, dependentOnItem stays null and the row is always enabled.
            /// </summary>
            public void ResolveDependencies(IValueResolver resolver)
            {
                if (attribute != null && !string.IsNullOrEmpty(attribute.DependsOnFlag))
                {
                    dependentOnItem = resolver.Find(attribute.DependsOnFlag);
                }
            }

            protected abstract void DisplayValueUI();

            public override string ToString()
            {
                return path;
            }

            /// <summary>
            /// Draws one row: the full path in a 300 pixel column, the value text in a 200 pixel
            /// column, then the subclass's control.
            /// </summary>
            public void OnGUI()
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(Path, GUILayout.Width(300));
                GUILayout.Label(Value, GUILayout.Width(200));
                DisplayValueUI();
                GUILayout.EndHorizontal();
            }
        }

        #endregion

        #region Nested type: MenuOptionBooleanToggle

        private class MenuOptionBooleanToggle : MenuOption
        {
            private ITweakableValue info;
            /// <summary>
            /// Display strings for the two states, replaced by the texts from a
            /// TweakableItemBooleanAttribute when the attribute is one.
            /// </summary>
            private string trueValue = "True";
            private string falseValue = "False";

            public MenuOptionBooleanToggle(string name, TweakableItemAttribute attribute, ITweakableValue fieldInfo)
                : base(name, attribute)
            {
                info = fieldInfo;

                var boolAttribute = attribute as TweakableItemBooleanAttribute;
                if (boolAttribute != null)
                {
                    trueValue = boolAttribute.TrueValue;
                    falseValue = boolAttribute.FalseValue;
                }
            }

            public override string Value
            {
                get { return BoolValue ? trueValue : falseValue; }
            }

            public override object RawValue
            {
                get { return info.GetValue(); }
            }

            private bool BoolValue
            {
                get
                {
                    // A read or cast failure is shown as false instead of breaking the whole GUI
                    // pass.
                    try
                    {
                        return (bool) info.GetValue();
                    }
                    catch
                    {
                        return false;
                    }
                }
                set
                {
                    // Writes only when the value actually changes, because this setter runs every
                    // GUI frame from DisplayValueUI.
                    if (BoolValue != value)
                        info.SetValue(value);
                }
            }

            protected override void DisplayValueUI()
            {
                BoolValue = GUILayout.Toggle(BoolValue, Path);
            }
        }

        #endregion

        #region Nested type: MenuOptionEnumerationChooser

        private class MenuOptionEnumerationChooser : MenuOption
        {
            private string[] enumValueNames;
            private int[] enumValues;
            private ITweakableValue info;

            public MenuOptionEnumerationChooser(string name, TweakableItemAttribute attribute, ITweakableValue fieldInfo)
                : base(name, attribute)
            {
                info = fieldInfo;
                // GetNames and GetValues list members in the same order, so the two arrays stay
                // parallel and index i names value i.
                enumValueNames = Enum.GetNames(info.ValueType);
                // Each member's numeric value as an int, whatever the enum's underlying type.
                enumValues = Enum.GetValues(info.ValueType).Cast<object>().Select(Convert.ToInt32).ToArray();
            }

            public override string Value
            {
                // Enum ToString gives the member name, or the number when no member matches.
                get { return info.GetValue().ToString(); }
            }

            /// <summary>
            /// Converts through int in both directions: the getter reads the numeric value, and the
            /// setter rebuilds a value of the tweakable's enum type with Enum.ToObject before
            /// writing it.
            /// </summary>
            public int IntValue
            {
                get { return Convert.ToInt32(info.GetValue()); }
                set
                {
                    if (IntValue != value)
                        info.SetValue(Enum.ToObject(info.ValueType, value));
                }
            }

            /// <summary>
            /// Linear search for the position of value in enumValues; returns -1 when no member has
            /// that number, for example a combination of flag bits.
            /// </summary>
            private int FindIndexOfValue(int value)
            {
                for (int i = 0; i < enumValues.Length; i++)
                {
                    if (enumValues[i] == value)
                        return i;
                }

                return -1;
            }

            protected override void DisplayValueUI()
            {
                // One button per member; a click writes that member's value.
                for (int i = 0; i < enumValues.Length; i++)
                {
                    if (GUILayout.Button(enumValueNames[i]))
                    {
                        IntValue = enumValues[i];
                    }
                }
            }
        }

        #endregion

        #region Nested type: MenuOptionFloatSlider

        private class MenuOptionFloatSlider : MenuOption
        {
            /// <summary>
            /// The slider range defaults to 0 to 1 unless a TweakableItemFloatAttribute supplies
            /// Min and Max.
            /// </summary>
            private float max = 1.0f;
            private float min;
            private ITweakableValue info;

            public MenuOptionFloatSlider(string name, TweakableItemAttribute attribute, ITweakableValue fieldInfo)
                : base(name, attribute)
            {
                info = fieldInfo;

                var floatAttribute = attribute as TweakableItemFloatAttribute;
                if (floatAttribute != null)
                {
                    min = floatAttribute.Min;
                    max = floatAttribute.Max;
                }
            }

            public override string Value
            {
                // Rounded to three decimals, hence the tilde: 0.12345 shows as "~0.123".
                get { return "~" + FloatValue.ToString("0.000"); }
            }

            private float FloatValue
            {
                get
                {
                    try
                    {
                        return (float) info.GetValue();
                    }
                    catch
                    {
                        // NaN marks a value that could not be read or cast to float.
                        return float.NaN;
                    }
                }
                set
                {
                    // Clamping keeps values inside the range, so 1.5 with the default range
                    // becomes 1; an unchanged value is not written back.
                    float realValue = Mathf.Clamp(value, min, max);
                    if (realValue != FloatValue)
                        info.SetValue(realValue);
                }
            }

            public override object RawValue
            {
                get { return info.GetValue(); }
            }

            protected override void DisplayValueUI()
            {
                FloatValue = GUILayout.HorizontalSlider(FloatValue, min, max);
            }
        }

        #endregion

        #region Nested type: MenuOptionGenericDisplayValue

        private class MenuOptionGenericDisplayValue : MenuOption
        {
            private ITweakableValue info;

            public MenuOptionGenericDisplayValue(string path, TweakableItemAttribute attribute, ITweakableValue fieldInfo)
                : base(path, attribute)
            {
                info = fieldInfo;
            }

            public override string Value
            {
                // Convert.ToString turns a null value into an empty string.
                get { return Convert.ToString(info.GetValue()); }
            }

            public override object RawValue
            {
                get { return info.GetValue(); }
            }

            protected override void DisplayValueUI()
            {
                // The value text appears twice in the row: once in the value column from
                // MenuOption.OnGUI and once here.
                GUILayout.Label(Value);
            }
        }

        #endregion

        #region Nested type: MenuOptionIntegerSlider

        private class MenuOptionIntegerSlider : MenuOption
        {
            /// <summary>
            /// The slider range defaults to 0 to 10 unless a TweakableItemIntegerAttribute supplies
            /// Min and Max; a value that cannot be read shows as 0.
            /// </summary>
            private int max = 10;
            private int min;
            private ITweakableValue info;

            public MenuOptionIntegerSlider(string name, TweakableItemAttribute attribute, ITweakableValue fieldInfo)
                : base(name, attribute)
            {
                info = fieldInfo;

                var integerAttribute = attribute as TweakableItemIntegerAttribute;
                if (integerAttribute != null)
                {
                    min = integerAttribute.Min;
                    max = integerAttribute.Max;
                }
            }

            public override string Value
            {
                get { return "~" + IntValue.ToString(); }
            }

            private int IntValue
            {
                get
                {
                    try
                    {
                        return (int) info.GetValue();
                    }
                    catch
                    {
                        return 0;
                    }
                }
                set
                {
                    int realValue = Mathf.Clamp(value, min, max);
                    if (realValue != IntValue)
                        info.SetValue(realValue);
                }
            }

            public override object RawValue
            {
                get { return info.GetValue(); }
            }

            protected override void DisplayValueUI()
            {
                // The slider works in floats, and the cast to int truncates, so dragging to 3.7
                // writes 3. The setter then clamps the result and skips equal values.
                IntValue = (int) GUILayout.HorizontalSlider(IntValue, min, max);
            }
        }

        #endregion

        #region Nested type: OptionResolve

        private class OptionResolve : IValueResolver
        {
            private IList<MenuOption> options;

            public OptionResolve(IList<MenuOption> options)
            {
                this.options = options;
            }

            #region IValueResolver Members

            public MenuOption Find(string path)
            {
                // Exact, case-sensitive match on the full path; the first matching option wins,
                // and null is returned when none matches.
                return options.Where(x => x.Path == path).FirstOrDefault();
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Stays null until the first OnOpen, which builds the tree once for this pane instance.
        /// </summary>
        private FoldableMenu rootMenu;

        /// <summary>
        /// Kept across frames so the scroll position survives between OnGUI calls.
        /// </summary>
        private Vector2 paneScroll = Vector2.zero;

        #region ICheatMenuPane Members

        public bool IsApplicable
        {
            get { return true; }
        }

        public string Name
        {
            get { return "General Tweaking"; }
        }

        public void OnClose()
        {
        }

        public void OnGUI()
        {
            paneScroll = GUILayout.BeginScrollView(paneScroll);
            // Still null before the pane has been opened.
            if (rootMenu != null)
            {
                rootMenu.OnGUI();
            }
            GUILayout.EndScrollView();
        }

        public void OnOpen()
        {
            // The root is created before InitialiseMenuTree because MakeSubOption files every
            // option under rootMenu.
            if (rootMenu == null)
            {
                rootMenu = new FoldableMenu("Root");
                InitialiseMenuTree();
            }
        }

        #endregion

        public void InitialiseMenuTree()
        {
            AddMenuItemsFromProvider(new DirectTweakablesProvider());
        }

        /// <summary>
        /// Builds an option of typeOfLeaf through its (string, TweakableItemAttribute,
        /// ITweakableValue) constructor, which every MenuOption subclass here declares, and files
        /// it in the tree. Returns null when typeOfLeaf has no such constructor.
        /// </summary>
        private MenuOption MakeSubOption(string name, Type typeOfLeaf, ITweakableValue tweakable)
        {
            var constructor = typeOfLeaf.GetConstructor(new Type[]
                {typeof (string), typeof (TweakableItemAttribute), typeof (ITweakableValue)});

            if (constructor != null)
            {
                int lastDotIndex = name.LastIndexOf('.');
                // The option keeps the full name as its Path, which a DependsOnFlag names, while
                // the prefix decides the submenu. For "Audio.Music.Volume" the option sits under
                // Audio > Music.
                var newOption =
                    constructor.Invoke(new object[]
                        {
                            name,
                            tweakable.Attribute, tweakable
                        }) as MenuOption;

                FoldableMenu.OrganizeMenuOption(rootMenu, lastDotIndex >= 0 ? name.Substring(0, lastDotIndex) : string.Empty, newOption);

                return newOption;
            }

            return null;
        }

        private void AddMenuItemsFromProvider(ITweakablesProvider provider)
        {
            var menuItems = new List<MenuOption>();
            foreach (string tweakableName in provider.TweakableNames)
            {
                var tweakable = provider.GetTweakable(tweakableName);
                Type menuType = typeof (MenuOptionGenericDisplayValue);

                // Read-only is checked first, so a read-only bool, float or int is still shown as
                // plain text.
                if (tweakable.ReadOnly)
                {
                    // Just add a generic display value.
                    menuType = typeof (MenuOptionGenericDisplayValue);
                }
                else if (tweakable.ValueType == typeof (bool))
                {
                    menuType = typeof (MenuOptionBooleanToggle);
                }
                else if (tweakable.ValueType == typeof (float))
                {
                    menuType = typeof (MenuOptionFloatSlider);
                }
                else if (tweakable.ValueType == typeof (int))
                {
                    menuType = typeof (MenuOptionIntegerSlider);
                }
                else if (typeof (Enum).IsAssignableFrom(tweakable.ValueType))
                {
                    menuType = typeof (MenuOptionEnumerationChooser);
                }
                else
                {
                    // An unsupported value type, such as string, throws here and stops the
                    // remaining tweakables from being added.
                    throw new InvalidOperationException("Cannot add a CheatMenu item for tweakable " + tweakable.Name);
                }

                menuItems.Add(MakeSubOption(tweakable.Name, menuType, tweakable));
            }

            // Dependencies are linked only after the loop, so a flag is found even when the
            // provider lists it after the items that depend on it.
            var resolver = new OptionResolve(menuItems);
            menuItems.ForEach(x => x.ResolveDependencies(resolver));
        }
    }
}
