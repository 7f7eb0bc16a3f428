// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Realms.Schema
{
    internal enum PropertyKind
    {
        /// <summary>A string, number, bool, date, ... (nullable or not).</summary>
        Value,

        /// <summary>A link to another object.</summary>
        Link,

        /// <summary>An IList of values or of objects.</summary>
        List,
    }

    /// <summary>One stored property of a class, found by reflection.</summary>
    internal sealed class PersistedProperty
    {
        private readonly MethodInfo _getter;
        private readonly MethodInfo _setter;
        private Func<object, object> _compiledGetter;

        public PersistedProperty(PropertyInfo info, PropertyKind kind, Type elementType)
        {
            Info = info;
            Name = info.Name;
            Kind = kind;
            ElementType = elementType;
            _getter = info.GetGetMethod();
            _setter = info.GetSetMethod(true);
        }

        public PropertyInfo Info { get; }

        public string Name { get; }

        public PropertyKind Kind { get; }

        /// <summary>The property type, or the item type of a list.</summary>
        public Type ElementType { get; }

        public bool ElementIsObject => typeof(RealmObjectBase).IsAssignableFrom(ElementType);

        public bool CanSet => _setter != null;

        public object Get(object target)
        {
            if (_compiledGetter == null)
            {
                _compiledGetter = CompileGetter() ?? (t => Invoke(_getter, t, null));
            }

            return _compiledGetter(target);
        }

        /// <summary>A delegate reading the property (much faster than reflection), or null.</summary>
        private Func<object, object> CompileGetter()
        {
            try
            {
                var instance = Expression.Parameter(typeof(object), "instance");
                var body = Expression.Convert(
                    Expression.Property(Expression.Convert(instance, Info.DeclaringType), Info),
                    typeof(object));
                return Expression.Lambda<Func<object, object>>(body, instance).Compile();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Set(object target, object value) => Invoke(_setter, target, new[] { value });

        public IList GetList(object target) => Get(target) as IList;

        private static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>
    /// What the stand-in stores of a class: the public instance properties with a public getter
    /// that are not [Ignored], whose type Realm can store, and that either have a setter or are
    /// lists. Members of RealmObjectBase itself are not stored.
    /// </summary>
    internal sealed class ClassModel
    {
        private static readonly ConcurrentDictionary<Type, ClassModel> Cache = new ConcurrentDictionary<Type, ClassModel>();

        private static readonly HashSet<Type> ValueTypes = new HashSet<Type>
        {
            typeof(string), typeof(bool), typeof(char), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort),
            typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
            typeof(DateTimeOffset), typeof(DateTime), typeof(Guid), typeof(byte[]),
        };

        private readonly List<KeyValuePair<FieldInfo, Type>> _listFields = new List<KeyValuePair<FieldInfo, Type>>();

        private ClassModel(Type type)
        {
            Type = type;
            Name = type.Name;
            var properties = new List<PersistedProperty>();
            var seen = new HashSet<string>();

            for (var level = type; level != null && level != typeof(RealmObject) && level != typeof(RealmObjectBase) && level != typeof(object); level = level.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var info in level.GetProperties(flags))
                {
                    if (info.GetIndexParameters().Length > 0 || !seen.Add(info.Name))
                    {
                        continue;
                    }

                    var getter = info.GetGetMethod();
                    if (getter == null || info.IsDefined(typeof(IgnoredAttribute), true))
                    {
                        continue;
                    }

                    var hasSetter = info.GetSetMethod(true) != null;
                    var listItem = ListItemType(info.PropertyType);
                    PersistedProperty property = null;
                    if (IsValueType(info.PropertyType))
                    {
                        if (hasSetter)
                        {
                            property = new PersistedProperty(info, PropertyKind.Value, info.PropertyType);
                        }
                    }
                    else if (typeof(RealmObjectBase).IsAssignableFrom(info.PropertyType))
                    {
                        if (hasSetter)
                        {
                            property = new PersistedProperty(info, PropertyKind.Link, info.PropertyType);
                        }
                    }
                    else if (listItem != null && (IsValueType(listItem) || typeof(RealmObjectBase).IsAssignableFrom(listItem)))
                    {
                        property = new PersistedProperty(info, PropertyKind.List, listItem);
                        if (!hasSetter)
                        {
                            // The backing field of a getter-only auto-property, created in the
                            // base constructor so that the list exists (Realm's weaver did this).
                            var field = level.GetField("<" + info.Name + ">k__BackingField", flags);
                            if (field != null && field.IsDefined(typeof(CompilerGeneratedAttribute), false)
                                && field.FieldType == info.PropertyType)
                            {
                                var listType = info.PropertyType.IsInterface || info.PropertyType.IsAbstract
                                    ? typeof(List<>).MakeGenericType(listItem)
                                    : info.PropertyType;
                                if (info.PropertyType.IsAssignableFrom(listType) && listType.GetConstructor(Type.EmptyTypes) != null)
                                {
                                    _listFields.Add(new KeyValuePair<FieldInfo, Type>(field, listType));
                                }
                            }
                        }
                    }

                    if (property == null)
                    {
                        continue;
                    }

                    properties.Add(property);
                    if (property.Kind == PropertyKind.Value && PrimaryKey == null && info.IsDefined(typeof(PrimaryKeyAttribute), true))
                    {
                        PrimaryKey = property;
                    }
                }
            }

            Properties = properties;
        }

        public Type Type { get; }

        /// <summary>The class name Realm uses: the CLR type's Name.</summary>
        public string Name { get; }

        /// <summary>The [PrimaryKey] property, or null.</summary>
        public PersistedProperty PrimaryKey { get; }

        public IReadOnlyList<PersistedProperty> Properties { get; }

        public static ClassModel For(Type type) => Cache.GetOrAdd(type, t => new ClassModel(t));

        /// <summary>Creates the lists of getter-only auto-properties that are still null.</summary>
        public void InitialiseLists(object instance)
        {
            foreach (var pair in _listFields)
            {
                if (pair.Key.GetValue(instance) == null)
                {
                    pair.Key.SetValue(instance, Activator.CreateInstance(pair.Value));
                }
            }
        }

        /// <summary>The primary key of an object, normalised for comparison (null gets a marker).</summary>
        public object KeyOf(RealmObjectBase instance) => NormaliseKey(PrimaryKey.Get(instance));

        public static object NormaliseKey(object key)
        {
            switch (key)
            {
                case null:
                    return NullKey.Instance;
                case string _:
                    return key;
                case int i:
                    return (long)i;
                case short s:
                    return (long)s;
                case byte b:
                    return (long)b;
                case char c:
                    return (long)c;
                default:
                    return key;
            }
        }

        /// <summary>Converts a key given as text to the key type of this class (null if impossible).</summary>
        public object KeyFromString(string key)
        {
            var type = Nullable.GetUnderlyingType(PrimaryKey.ElementType) ?? PrimaryKey.ElementType;
            if (key == null)
            {
                return NullKey.Instance;
            }

            if (type == typeof(string))
            {
                return key;
            }

            try
            {
                return NormaliseKey(Convert.ChangeType(key, type, System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsValueType(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return ValueTypes.Contains(underlying);
        }

        /// <summary>The item type T if the type is IList&lt;T&gt; or implements it, else null.</summary>
        public static Type ListItemType(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                return null;
            }

            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return type.GetGenericArguments()[0];
            }

            foreach (var candidate in type.GetInterfaces())
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return candidate.GetGenericArguments()[0];
                }
            }

            return null;
        }

        /// <summary>Stands for a null primary key in dictionaries.</summary>
        internal sealed class NullKey
        {
            public static readonly NullKey Instance = new NullKey();

            public override string ToString() => "null";
        }
    }

    /// <summary>Compares objects by reference, whatever Equals the models define.</summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y) => ReferenceEquals(x, y);

        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
