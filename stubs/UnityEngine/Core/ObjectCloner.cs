// Stand-in for what UnityEngine's Object.Instantiate does, for Unity's serialization rules and for
// ISerializationCallbackReceiver (the Unity engine cannot be had here). Serialized fields: public or [SerializeField], not readonly,
// not [NonSerialized], of a type Unity serializes (primitives, enums, strings, engine objects,
// [Serializable] classes and structs, the engine's own value types, arrays and List<T> of those);
// the engine's own components and assets keep all their fields (they stand for the engine's native
// state). Instantiate copies a GameObject hierarchy with all its components: serialized values are
// copied deeply (a null array, list, string or serializable class comes out empty, as Unity's
// serializer makes it), references to objects inside the copied hierarchy are pointed at their
// copies, OnBeforeSerialize/OnAfterDeserialize are called around the copy, and Awake/OnEnable follow
// once the whole copy is built, as in Unity. A ScriptableObject is copied the
// same way; another asset member-wise, with its collections duplicated.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    internal static class SerializationRules {
        private static readonly Assembly s_Engine = typeof(Object).Assembly;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> s_PlainValues = new ConcurrentDictionary<Type, bool>();

        internal static bool IsEngineType(Type type) {
            return type.Assembly == s_Engine;
        }

        // The engine's base types, whose state Instantiate and JsonUtility handle themselves.
        internal static bool IsCoreType(Type type) {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
                || type == typeof(ScriptableObject) || type == typeof(Transform) || type == typeof(GameObject)
                || type == typeof(object) || type == typeof(ValueType);
        }

        internal static bool IsSerializableClass(Type type) {
#pragma warning disable SYSLIB0050
            bool serializable = (type.Attributes & TypeAttributes.Serializable) != 0;
#pragma warning restore SYSLIB0050
            return serializable && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type);
        }

        // The serialized fields of a type, its base types' first.
        internal static FieldInfo[] SerializedFields(Type type) {
            return s_Fields.GetOrAdd(type, FindSerializedFields);
        }

        private static FieldInfo[] FindSerializedFields(Type type) {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType) {
                chain.Add(t);
            }
            chain.Reverse();
            List<FieldInfo> fields = new List<FieldInfo>();
            HashSet<string> names = new HashSet<string>();
            foreach (Type t in chain) {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType)) {
                        continue;
                    }
                    bool include;
                    if (IsEngineType(field.DeclaringType)) {
                        include = true;
                    } else {
                        // A [SerializeReference] field must still pass IsSerializableType here. So
                        // one typed as an interface, an abstract class or object is not copied at
                        // all. A null one of a serializable class is filled by EmptyValue, and two
                        // fields sharing one object get separate copies. Unity copies such fields
                        // with their concrete types, keeps a null one null and keeps shared
                        // references shared within the object.
                        include = (field.IsPublic || field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(SerializeReference), true))
                            && !field.IsInitOnly && IsSerializableType(field.FieldType);
                    }
                    if (include && names.Add(field.Name)) {
                        fields.Add(field);
                    }
                }
            }
            return fields.ToArray();
        }

        internal static bool IsSerializableType(Type type) {
            if (type.IsArray) {
                Type element = type.GetElementType();
                return type.GetArrayRank() == 1 && !IsCollection(element) && IsSerializableType(element);
            }
            if (IsList(type)) {
                Type element = type.GetGenericArguments()[0];
                return !IsCollection(element) && IsSerializableType(element);
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type)) {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsPointer || type == typeof(object)) {
                return false;
            }
            if (IsEngineType(type)) {
                return true;
            }
            // Any class that carries [Serializable] passes here, .NET's own included. A
            // Dictionary<,> or HashSet<> field therefore counts as serialized, but the entries it
            // holds in private fields are not carried over. Unity does not serialize these
            // collections, so its copy keeps what the constructor gave the field.
            return IsSerializableClass(type);
        }

        internal static bool IsList(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsCollection(Type type) {
            return type.IsArray || IsList(type);
        }

        // A struct made of numbers and such alone, that a plain copy copies whole.
        internal static bool IsPlainValue(Type type) {
            return s_PlainValues.GetOrAdd(type, t => {
                if (t.IsPrimitive || t.IsEnum) {
                    return true;
                }
                if (!t.IsValueType) {
                    return false;
                }
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (field.FieldType == t || !IsPlainValue(field.FieldType)) {
                        return false;
                    }
                }
                return true;
            });
        }
    }

    internal static class ObjectCloner {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace, bool setPose, Vector3 position, Quaternion rotation) {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go != null || component != null) {
                GameObject source = go ?? component.m_GameObject;
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject copy = CopyHierarchy(source, map);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map) {
                    if (pair.Key is Component) {
                        CopyFields(pair.Key, pair.Value, map);
                    }
                }
                Place(source.m_Transform, copy, parent, instantiateInWorldSpace, setPose, position, rotation);
                CoreLoop.RefreshActivation(copy);
                return component != null ? map[component] : copy;
            }
            ScriptableObject scriptable = original as ScriptableObject;
            if (scriptable != null) {
                ScriptableObject copy = ScriptableObject.CreateBare(scriptable.GetType());
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                map[scriptable] = copy;
                CopyFields(scriptable, copy, map);
                copy.name = scriptable.name + "(Clone)";
                copy.hideFlags = scriptable.hideFlags;
                CoreLoop.AwakenScriptableObject(copy);
                return copy;
            }
            Object asset = original.MemberwiseCopy();
            asset.name = original.name + "(Clone)";
            DuplicateCollections(asset);
            return asset;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map) {
            Transform sourceTransform = source.m_Transform;
            GameObject copy = GameObject.CreateBare(source.name, sourceTransform.GetType());
            Transform copyTransform = copy.m_Transform;
            map[source] = copy;
            map[sourceTransform] = copyTransform;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            copy.isStatic = source.isStatic;
            copyTransform.m_LocalPosition = sourceTransform.m_LocalPosition;
            copyTransform.m_LocalRotation = sourceTransform.m_LocalRotation;
            copyTransform.m_LocalScale = sourceTransform.m_LocalScale;
            copyTransform.hideFlags = sourceTransform.hideFlags;
            if (sourceTransform is RectTransform) {
                ((RectTransform)sourceTransform).CopyLayoutTo((RectTransform)copyTransform);
            }
            CoreLoop.RegisterComponent(copyTransform);
            foreach (Component component in source.m_Components) {
                if (ReferenceEquals(component, sourceTransform) || component.m_Destroyed) {
                    continue;
                }
                Component componentCopy = (Component)CoreLoop.Construct(component.GetType());
                componentCopy.m_GameObject = copy;
                componentCopy.hideFlags = component.hideFlags;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null) {
                    ((Behaviour)componentCopy).m_Enabled = behaviour.m_Enabled;
                }
                copy.m_Components.Add(componentCopy);
                map[component] = componentCopy;
                CoreLoop.RegisterComponent(componentCopy);
            }
            foreach (Transform child in sourceTransform.m_Children) {
                if (child.m_GameObject.m_Destroyed) {
                    continue;
                }
                GameObject childCopy = CopyHierarchy(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = copyTransform;
                copyTransform.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        private static void Place(Transform source, GameObject copy, Transform parent, bool instantiateInWorldSpace, bool setPose, Vector3 position, Quaternion rotation) {
            Transform target = copy.m_Transform;
            if (parent != null && parent.m_Destroyed) {
                parent = null;
            }
            CoreScenes.Attach(copy, parent);
            if (setPose) {
                target.position = position;
                target.rotation = rotation;
            } else if (parent == null) {
                target.position = source.position;
                target.rotation = source.rotation;
            } else if (instantiateInWorldSpace) {
                Vector3 scale = source.lossyScale;
                Vector3 parentScale = parent.lossyScale;
                target.position = source.position;
                target.rotation = source.rotation;
                target.m_LocalScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
        }

        private static float Divide(float value, float by) {
            return by == 0f ? 0f : value / by;
        }

        // Copies the serialized fields of one engine object onto its copy.
        private static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map) {
            BeforeSerialize(source);
            foreach (FieldInfo field in SerializationRules.SerializedFields(source.GetType())) {
                bool engineField = SerializationRules.IsEngineType(field.DeclaringType);
                object value = field.GetValue(source);
                object current = field.GetValue(copy);
                bool assign = true;
                object copied = value == null && !engineField ? EmptyValue(field.FieldType, 0) : CopyValue(value, current, engineField, map, 0, out assign);
                if (assign) {
                    field.SetValue(copy, copied);
                }
            }
            AfterDeserialize(copy);
        }

        internal static void BeforeSerialize(object source) {
            ISerializationCallbackReceiver receiver = source as ISerializationCallbackReceiver;
            if (receiver != null) {
                try {
                    receiver.OnBeforeSerialize();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        internal static void AfterDeserialize(object copy) {
            ISerializationCallbackReceiver receiver = copy as ISerializationCallbackReceiver;
            if (receiver != null) {
                try {
                    receiver.OnAfterDeserialize();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        // What Unity's serializer gives for a null field of a script: an empty string, array or
        // list, a new instance of a serializable class; engine object references stay null.
        private static object EmptyValue(Type type, int depth) {
            if (type == typeof(string)) {
                return string.Empty;
            }
            if (type.IsArray) {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (SerializationRules.IsList(type)) {
                return Activator.CreateInstance(type);
            }
            if (depth < MaxDepth && !typeof(Object).IsAssignableFrom(type) && !type.IsValueType && SerializationRules.IsSerializableClass(type) && !type.ContainsGenericParameters) {
                try {
                    object instance = CoreLoop.Construct(type);
                    foreach (FieldInfo field in SerializationRules.SerializedFields(type)) {
                        if (field.GetValue(instance) == null) {
                            field.SetValue(instance, EmptyValue(field.FieldType, depth + 1));
                        }
                    }
                    return instance;
                } catch (Exception) {
                    return null;
                }
            }
            return null;
        }

        private static object CopyValue(object value, object current, bool engineField, Dictionary<Object, Object> map, int depth, out bool assign) {
            assign = true;
            if (value == null) {
                return null;
            }
            Object engineObject = value as Object;
            if (!ReferenceEquals(engineObject, null)) {
                Object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : engineObject;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) {
                return value;
            }
            if (value is Delegate) {
                assign = false;
                return null;
            }
            if (depth >= MaxDepth) {
                return value;
            }
            if (type.IsArray) {
                Array array = (Array)value;
                if (array.Rank != 1) {
                    return array.Clone();
                }
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) {
                    bool assignElement;
                    object element = CopyValue(array.GetValue(i), null, engineField, map, depth + 1, out assignElement);
                    if (assignElement) {
                        arrayCopy.SetValue(element, i);
                    }
                }
                return arrayCopy;
            }
            if (SerializationRules.IsList(type)) {
                IList list = (IList)value;
                IList listCopy = (IList)Activator.CreateInstance(type, list.Count);
                foreach (object item in list) {
                    bool assignElement;
                    object element = CopyValue(item, null, engineField, map, depth + 1, out assignElement);
                    if (assignElement) {
                        listCopy.Add(element);
                    }
                }
                return listCopy;
            }
            if (type.IsValueType) {
                if (SerializationRules.IsPlainValue(type)) {
                    return value;
                }
                // The box is already a copy; its reference fields are copied in turn.
                CopyMembers(value, value, SerializationRules.IsEngineType(type), map, depth + 1);
                return value;
            }
            if (SerializationRules.IsSerializableClass(type)) {
                object instance;
                try {
                    instance = CoreLoop.Construct(type);
                } catch (Exception) {
                    instance = RuntimeHelpers.GetUninitializedObject(type);
                }
                CopyMembers(value, instance, SerializationRules.IsEngineType(type), map, depth + 1);
                return instance;
            }
            if (!engineField || current != null) {
                // Not serialized: the copy keeps what its constructor gave it.
                assign = false;
                return null;
            }
            return value;
        }

        private static void CopyMembers(object source, object copy, bool engineType, Dictionary<Object, Object> map, int depth) {
            BeforeSerialize(source);
            FieldInfo[] fields = engineType
                ? source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                : SerializationRules.SerializedFields(source.GetType());
            foreach (FieldInfo field in fields) {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) {
                    continue;
                }
                object value = field.GetValue(source);
                object current = ReferenceEquals(source, copy) ? null : field.GetValue(copy);
                bool assign = true;
                object copied = value == null && !engineType ? EmptyValue(field.FieldType, depth) : CopyValue(value, current, engineType, map, depth, out assign);
                if (assign) {
                    field.SetValue(copy, copied);
                }
            }
            AfterDeserialize(copy);
        }

        // After a member-wise copy of an asset: its arrays and collections get their own copies.
        private static void DuplicateCollections(Object asset) {
            for (Type t = asset.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = field.GetValue(asset);
                    if (value == null) {
                        continue;
                    }
                    object duplicate = Duplicate(value);
                    if (!ReferenceEquals(duplicate, value)) {
                        field.SetValue(asset, duplicate);
                    }
                }
            }
        }

        private static object Duplicate(object value) {
            Array array = value as Array;
            if (array != null) {
                return array.Clone();
            }
            Type type = value.GetType();
            if (!type.IsGenericType) {
                return value;
            }
            Type definition = type.GetGenericTypeDefinition();
            Type[] arguments = type.GetGenericArguments();
            Type source;
            if (definition == typeof(List<>) || definition == typeof(HashSet<>)) {
                source = typeof(IEnumerable<>).MakeGenericType(arguments);
            } else if (definition == typeof(Dictionary<,>)) {
                source = typeof(IDictionary<,>).MakeGenericType(arguments);
            } else {
                return value;
            }
            ConstructorInfo constructor = type.GetConstructor(new[] { source });
            return constructor == null ? value : constructor.Invoke(new[] { value });
        }
    }
}
