// Stand-in for the Realm package (namespace Realms), written for this project because no package
// registry here serves Realm. It is a small object database: objects are kept by reference (the
// instance passed to Add is the one All and Find return), one store per database path shared by
// every Realm instance and thread, and the committed state is saved as JSON in the database file.
// It does NOT encrypt: RealmConfiguration.EncryptionKey is accepted and ignored, so the file is
// plain text.

using System;
using System.Globalization;

namespace Realms
{
    /// <summary>
    /// A single stored value as the hand-woven accessors pass it to SetValue and read it back from
    /// GetValue. A cast to a model class works through the conversion to RealmObjectBase followed
    /// by an ordinary down-cast, e.g. <c>(RInstructionConfig)GetValue("Config")</c>.
    /// </summary>
    public readonly struct RealmValue : IEquatable<RealmValue>
    {
        private readonly object _value;

        private RealmValue(object value)
        {
            _value = value;
        }

        internal object Raw => _value;

        internal static RealmValue FromObject(object value) => new RealmValue(value);

        public static implicit operator RealmValue(string value) => new RealmValue(value);

        public static implicit operator RealmValue(int value) => new RealmValue(value);

        public static implicit operator RealmValue(long value) => new RealmValue(value);

        public static implicit operator RealmValue(bool value) => new RealmValue(value);

        public static implicit operator RealmValue(double value) => new RealmValue(value);

        public static implicit operator RealmValue(float value) => new RealmValue(value);

        public static implicit operator RealmValue(DateTimeOffset value) => new RealmValue(value);

        public static implicit operator RealmValue(int? value) => new RealmValue(value);

        public static implicit operator RealmValue(RealmObjectBase value) => new RealmValue(value);

        public static explicit operator string(RealmValue value) =>
            value._value == null ? null : value._value as string ?? Convert.ToString(value._value, CultureInfo.InvariantCulture);

        public static explicit operator int(RealmValue value) =>
            value._value == null ? 0 : Convert.ToInt32(value._value, CultureInfo.InvariantCulture);

        public static explicit operator long(RealmValue value) =>
            value._value == null ? 0L : Convert.ToInt64(value._value, CultureInfo.InvariantCulture);

        public static explicit operator bool(RealmValue value) =>
            value._value != null && Convert.ToBoolean(value._value, CultureInfo.InvariantCulture);

        public static explicit operator double(RealmValue value) =>
            value._value == null ? 0d : Convert.ToDouble(value._value, CultureInfo.InvariantCulture);

        public static explicit operator float(RealmValue value) =>
            value._value == null ? 0f : Convert.ToSingle(value._value, CultureInfo.InvariantCulture);

        public static explicit operator DateTimeOffset(RealmValue value)
        {
            switch (value._value)
            {
                case null:
                    return default;
                case DateTimeOffset dto:
                    return dto;
                case DateTime dt:
                    return new DateTimeOffset(dt);
                case string s:
                    return DateTimeOffset.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    throw new InvalidCastException($"A {value._value.GetType().Name} value is not a date.");
            }
        }

        public static explicit operator int?(RealmValue value) =>
            value._value == null ? (int?)null : Convert.ToInt32(value._value, CultureInfo.InvariantCulture);

        public static explicit operator RealmObjectBase(RealmValue value)
        {
            if (value._value == null || value._value is RealmObjectBase)
            {
                return (RealmObjectBase)value._value;
            }

            throw new InvalidCastException($"A {value._value.GetType().Name} value is not an object link.");
        }

        public bool Equals(RealmValue other) => Equals(_value, other._value);

        public override bool Equals(object obj) => obj is RealmValue other && Equals(other);

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;

        public override string ToString() =>
            _value == null ? "<null>" : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }
}
