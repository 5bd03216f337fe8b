// Stand-in for the Java runtime types of Mono.Android (Java.Lang.Object, Java.Util.UUID, Java.Util.Locale).
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>
    /// Dispose here does nothing, whereas Mono.Android's Java.Lang.Object.Dispose releases the Java
    /// object reference it holds.
    /// </summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString("D");

        public override bool Equals(object obj) => obj is UUID u && u._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public sealed class Locale : Java.Lang.Object
    {
        readonly string _name;

        Locale(string name)
        {
            _name = name;
        }

        /// <summary>The phone's locale, e.g. "en_US"; here the machine's UI culture.</summary>
        public static Locale Default
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return new Locale(string.IsNullOrEmpty(name) ? "en_US" : name.Replace('-', '_'));
            }
        }

        public override string ToString() => _name;
    }
}
