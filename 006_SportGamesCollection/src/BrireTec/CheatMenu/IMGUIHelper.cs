/*
 * Draws editable number fields for immediate-mode GUI that keep the user's raw text while typing
 * and return a number on each call. One set of static fields tracks the single field being edited:
 * its control id, its text buffer and the last value it produced, with FloatField and IntField
 * sharing the id and buffer. A field becomes active when it gains keyboard focus and returns
 * parsed values as soon as the text parses. On losing focus it turns unparseable text into a
 * number through ForceParseFloat or ForceParseInt, and the label overloads wrap the bare field in
 * a horizontal row.
 */
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using UnityEngine;

namespace BrireTec.CheatMenu
{
    public static class IMGUIHelper
    {
        /// <summary>
        /// Id of the field being edited, or -1 when none; while a field is active its text comes
        /// from activeFloatFieldString, not from the caller's value.
        /// </summary>
        private static int activeFloatField = -1;
        private static string activeFloatFieldString = string.Empty;
        private static float activeFloatFieldLastValue = 0;
        private static int activeIntFieldLastValue = 0;

        [PublicAPI]
        public static float FloatField(float value)
        {
            var rect = GUILayoutUtility.GetRect(
                new GUIContent(value.ToString(CultureInfo.InvariantCulture)), GUI.skin.label, GUILayout.ExpandWidth(false),
                GUILayout.MinWidth(40f));
            // GUI.TextField below claims the next control id, so adding 1 predicts its id for the
            // comparison with GUIUtility.keyboardControl; a result of 0 means GetControlID
            // returned -1, and the value is passed through unchanged.
            var id = GUIUtility.GetControlID("FloatField".GetHashCode(), FocusType.Passive, rect) + 1;
            if (id == 0)
                return value;
            var isActiveField = activeFloatField == id;
            var hasKeyboardFocus = id == GUIUtility.keyboardControl;
            // If the caller changed the value while this field is focused, the text buffer is
            // replaced with the new value so the edit shows it.
            if (hasKeyboardFocus && isActiveField && activeFloatFieldLastValue != value)
            {
                activeFloatFieldLastValue = value;
                activeFloatFieldString = value.ToString(CultureInfo.InvariantCulture);
            }

            // The active field shows its buffer, so partial input such as "1." or "-" survives
            // across frames instead of being redrawn from the value.
            var input = isActiveField ? activeFloatFieldString : value.ToString(CultureInfo.InvariantCulture);
            var text = GUI.TextField(rect, input);
            if (isActiveField)
                activeFloatFieldString = text;
            var parsed = true;
            // Text equal to the formatted value needs no parse. Otherwise, with value 2, text
            // "2.5" returns 2.5 at once, while "abc" fails, returns 2 and leaves parsed false for
            // the focus-loss step.
            if (text != value.ToString(CultureInfo.InvariantCulture))
            {
                parsed = float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedValue);
                if (parsed)
                    value = activeFloatFieldLastValue = parsedValue;
            }

            // Gaining focus makes this field the active one and seeds the buffer with the current
            // text and value.
            if (hasKeyboardFocus && !isActiveField)
            {
                activeFloatField = id;
                activeFloatFieldString = text;
                activeFloatFieldLastValue = value;
            }
            else if (!hasKeyboardFocus && isActiveField)
            {
                // Losing focus ends the edit, and text that never parsed is turned into a number
                // by ForceParseFloat instead of being dropped.
                activeFloatField = -1;
                if (!parsed)
                    value = ForceParseFloat(text);
            }

            return value;
        }
        
        [PublicAPI]
        public static float FloatField(GUIContent label, float value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, label != GUIContent.none ? GUILayout.ExpandWidth(true) : GUILayout.ExpandWidth(false));
            value = FloatField(value);
            GUILayout.EndHorizontal();
            return value;
        }
        
        [PublicAPI]
        public static int IntField(GUIContent label, int value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, label != GUIContent.none ? GUILayout.ExpandWidth(true) : GUILayout.ExpandWidth(false));
            value = IntField(value);
            GUILayout.EndHorizontal();
            return value;
        }
        
        [PublicAPI]
        public static int IntField(int value)
        {
            var rect = GUILayoutUtility.GetRect(
                new GUIContent(value.ToString()), GUI.skin.label, GUILayout.ExpandWidth(false),
                GUILayout.MinWidth(40f));
            // Uses the same hash key as FloatField and shares activeFloatField and
            // activeFloatFieldString with it; only the last value is kept separately, in
            // activeIntFieldLastValue.
            var id = GUIUtility.GetControlID("FloatField".GetHashCode(), FocusType.Passive, rect) + 1;
            if (id == 0)
                return value;
            var isActiveField = activeFloatField == id;
            var hasKeyboardFocus = id == GUIUtility.keyboardControl;
            if (hasKeyboardFocus && isActiveField && activeIntFieldLastValue != value)
            {
                activeIntFieldLastValue = value;
                activeFloatFieldString = value.ToString();
            }

            var input = isActiveField ? activeFloatFieldString : value.ToString();
            var text = GUI.TextField(rect, input);
            if (isActiveField)
                activeFloatFieldString = text;
            var parsed = true;
            if (text != value.ToString())
            {
                parsed = int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedValue);
                if (parsed)
                    value = activeIntFieldLastValue = parsedValue;
            }

            if (hasKeyboardFocus && !isActiveField)
            {
                activeFloatField = id;
                activeFloatFieldString = text;
                activeIntFieldLastValue = value;
            }
            else if (!hasKeyboardFocus && isActiveField)
            {
                activeFloatField = -1;
                if (!parsed)
                    value = ForceParseInt(text);
            }

            return value;
        }

        /// <summary>
        /// Tries a normal float parse first. If that fails, it keeps only the leading run of
        /// decimal-digit characters and parses those, so "12a3" becomes 12 and "abc" becomes 0.
        /// </summary>
        private static float ForceParseFloat(string str)
        {
            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return number;
            var seenDecimalPoint = false;
            var result = new List<char>(str);
            for (var i = 0; i < result.Count; i++)
            {
                var unicodeCategory = char.GetUnicodeCategory(str[i]);
                if (unicodeCategory != UnicodeCategory.DecimalDigitNumber)
                {
                    result.RemoveRange(i, result.Count - i);
                    break;
                }

                if (str[i] == '.')
                {
                    if (seenDecimalPoint)
                    {
                        result.RemoveRange(i, result.Count - i);
                        break;
                    }

                    seenDecimalPoint = true;
                }
            }

            // An empty prefix, as for input starting with a letter, yields 0 without logging.
            if (result.Count == 0)
                return 0f;
            str = new string(result.ToArray());
            if (!float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                Debug.LogError("Could not parse " + str);
            return number;
        }
        
        /// <summary>
        /// Same recovery as ForceParseFloat but with integer parsing, so "42kg" becomes 42.
        /// </summary>
        private static int ForceParseInt(string str)
        {
            if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return number;
            var seenDecimalPoint = false;
            var result = new List<char>(str);
            for (var i = 0; i < result.Count; i++)
            {
                var unicodeCategory = char.GetUnicodeCategory(str[i]);
                if (unicodeCategory != UnicodeCategory.DecimalDigitNumber)
                {
                    result.RemoveRange(i, result.Count - i);
                    break;
                }

                if (str[i] == '.')
                {
                    if (seenDecimalPoint)
                    {
                        result.RemoveRange(i, result.Count - i);
                        break;
                    }

                    seenDecimalPoint = true;
                }
            }

            if (result.Count == 0)
                return 0;
            str = new string(result.ToArray());
            // A digit prefix too long for int, such as "99999999999x", fails here; the error is
            // logged and 0 is returned.
            if (!int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                Debug.LogError("Could not parse " + str);
            return number;
        }
    }
}
