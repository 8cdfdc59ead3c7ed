/*
 * Lets static fields and properties be marked with an attribute so that a menu-style tool can find
 * them by path and read or write them at runtime. When DirectTweakablesProvider is constructed, it
 * scans every type in every loaded assembly. It keys each marked static member by its MenuPath and
 * wraps it in a field or property adapter that implements ITweakableValue. Callers list
 * TweakableNames, fetch an entry by name, and then get or set its value through reflection. The
 * attribute subclass on the entry carries range or label data for showing it.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VALTERO.Tweaking {

	/// <summary>
	/// Picks one of the preset true/false label pairs that the second TweakableItemBooleanAttribute
	/// constructor copies into TrueValue and FalseValue.
	/// </summary>
	public enum DefaultBooleanNames {
		TrueFalse,
		YesNo,
		OneZero,
		VisibleInvisible,
		EnabledDisabled,
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemAttribute : Attribute {
		public string MenuPath;
		public string DependsOnFlag = string.Empty;

		public TweakableItemAttribute (string path) {
			MenuPath = path;
		}
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemFloatAttribute : TweakableItemAttribute {
		public float Min;
		/// <summary>
		/// Min is left at 0, so an unconfigured float item covers the range 0 to 1.
		/// </summary>
		public float Max = 1f;

		public TweakableItemFloatAttribute (string path) : base (path) {
		}
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemDisplayAttribute : TweakableItemAttribute {
		public TweakableItemDisplayAttribute (string path) : base (path) {
		}
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemIntegerAttribute : TweakableItemAttribute {
		public int Min;
		/// <summary>
		/// Min is left at 0, so an unconfigured integer item covers the range 0 to 10.
		/// </summary>
		public int Max = 10;
		public TweakableItemIntegerAttribute (string path) : base (path) {
		}
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemEnumerationAttribute : TweakableItemAttribute {
		public TweakableItemEnumerationAttribute (string path) : base (path) {
		}

	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class TweakableItemBooleanAttribute : TweakableItemAttribute {
		public string TrueValue = "True";
		public string FalseValue = "False";
		public TweakableItemBooleanAttribute (string path) : base (path) {

		}

		public TweakableItemBooleanAttribute (string path, DefaultBooleanNames defaultName) : base (path) {

			// A value outside the listed cases matches no branch, so the field defaults "True" and
			// "False" stay in place.
			switch (defaultName) {
				case DefaultBooleanNames.OneZero:
					TrueValue = "1";
					FalseValue = "0";
					break;
				case DefaultBooleanNames.TrueFalse:
					TrueValue = "True";
					FalseValue = "False";
					break;
				case DefaultBooleanNames.YesNo:
					TrueValue = "Yes";
					FalseValue = "No";
					break;
				case DefaultBooleanNames.VisibleInvisible:
					TrueValue = "Visible";
					FalseValue = "Invisible";
					break;
				case DefaultBooleanNames.EnabledDisabled:
					TrueValue = "Enabled";
					FalseValue = "Disabled";
					break;
			}
		}
	}
	public interface ITweakableValue {
		string Name { get; }
		bool ReadOnly { get; }
		Type ValueType { get; }
		TweakableItemAttribute Attribute { get; }

		object GetValue ();

		void SetValue (object value);
	}

	public interface ITweakablesProvider {
		IEnumerable<string> TweakableNames { get; }
		ITweakableValue GetTweakable (string name);
	}

	public class DirectTweakablesProvider : ITweakablesProvider {

		/// <summary>
		/// Keyed by MenuPath, so two members with the same path make Add throw ArgumentException,
		/// and the constructor fails.
		/// </summary>
		Dictionary<string, ITweakableValue> existingValues = new Dictionary<string, ITweakableValue> ();

		/// <summary>
		/// The scan runs once here, so assemblies loaded after construction are never examined.
		/// </summary>
		public DirectTweakablesProvider () {
			Investigate (AppDomain.CurrentDomain);
		}

		void Investigate (AppDomain domain) {
			foreach (var assembly in domain.GetAssemblies ()) {
				Investigate (assembly);
			}
		}

		void Investigate (Assembly assembly) {
			foreach (var type in assembly.GetTypes ()) {
				// Only static members are taken, because the adapters read and write with a null
				// target instance.
				foreach (var field in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
					var attributes = field.GetCustomAttributes (typeof (TweakableItemAttribute), true);
					if (attributes.Length > 0) {
						// Inherited lookup also matches every subclass, such as the float or
						// boolean attributes; if several are present, only the first one returned
						// is used.
						var attribute = (attributes [0] as TweakableItemAttribute);
						existingValues.Add (attribute.MenuPath, new ConnectedField (attribute.MenuPath, attribute is TweakableItemDisplayAttribute, attribute, field));
					}
				}

				foreach (var property in type.GetProperties (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
					var attributes = property.GetCustomAttributes (typeof (TweakableItemAttribute), true);
					if (attributes.Length > 0) {
						var attribute = (attributes [0] as TweakableItemAttribute);
						existingValues.Add (attribute.MenuPath, new ConnectedProperty (attribute.MenuPath, attribute is TweakableItemDisplayAttribute, attribute, property));
					}
				}
			}
		}

		public IEnumerable<string> TweakableNames {
			get {
				// Returns the live key collection, so it reflects the dictionary as it is when
				// enumerated.
				return existingValues.Keys;
			}
		}

		public ITweakableValue GetTweakable (string name) {
			// An unknown name makes the dictionary indexer throw KeyNotFoundException.
			return existingValues [name];
		}

		class ConnectedField : ITweakableValue {

			public ConnectedField (string name, bool readOnly, TweakableItemAttribute attribute, FieldInfo fi) {
				Name = name;
				ReadOnly = readOnly;
				Attribute = attribute;
				fieldInfo = fi;
			}

			public string Name { get; private set; }

			public bool ReadOnly { get; private set; }

			public TweakableItemAttribute Attribute { get; private set; }

			FieldInfo fieldInfo;

			/// <summary>
			/// On failure, the exception message is returned in place of the value, so a caller can
			/// get a string even when ValueType is not string.
			/// </summary>
			public object GetValue () {
				try {
					return fieldInfo.GetValue (null);
				} catch (Exception ex) {
					return ex.Message;
				}
			}

			/// <summary>
			/// Any failure, such as a value of the wrong type, is swallowed and the field keeps its
			/// old value.
			/// </summary>
			public void SetValue (object value) {
				try {
					fieldInfo.SetValue (null, value);
				} catch (Exception) {
				}
			}

			public Type ValueType {
				get {
					return fieldInfo.FieldType;
				}
			}
		}

		class ConnectedProperty : ITweakableValue {

			public ConnectedProperty (string name, bool readOnly, TweakableItemAttribute attribute, PropertyInfo pi) {
				Name = name;
				ReadOnly = readOnly;
				Attribute = attribute;
				propertyInfo = pi;
			}

			public string Name { get; private set; }

			public bool ReadOnly { get; private set; }

			public TweakableItemAttribute Attribute { get; private set; }

			PropertyInfo propertyInfo;

			public object GetValue () {
				try {
					// The null index arguments mean only non-indexed static properties are read
					// this way; on failure, the message string is returned just as in
					// ConnectedField.
					return propertyInfo.GetValue (null, null);
				} catch (Exception ex) {
					return ex.Message;
				}
			}

			public void SetValue (object value) {
				try {
					// Errors are discarded here as well, so a property with no setter, or a setter
					// that throws, is left unchanged without any error being raised.
					propertyInfo.SetValue (null, value, null);
				} catch (Exception) {
				}
			}

			public Type ValueType {
				get {
					return propertyInfo.PropertyType;
				}
			}
		}
	}
}
