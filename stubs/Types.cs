// Stand-in for the Grasshopper SDK (not served by any registry): the data wrappers ("goo") and the
// conversions the canvas applies when data flows into a parameter of another type.
using System;
using System.Drawing;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T Value { get; set; }
        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public virtual object ScriptVariable() => Value;
        public override string ToString() => Value?.ToString() ?? "Null";
    }

    /// <summary>The goo of the built-in parameter types.</summary>
    public class GH_Builtin<T> : GH_Goo<T>
    {
        /// <summary>
        /// Value types are always valid here, and a curve or mesh is valid whenever it is not null;
        /// Grasshopper's own GH_Curve and GH_Mesh also require the geometry's own IsValid to be
        /// true.
        /// </summary>
        public override bool IsValid => Value != null;
        public override string TypeName => typeof(T).Name;
        public override string TypeDescription => typeof(T).Name;
        /// <summary>
        /// MemberwiseClone is shallow, so in this stub a duplicated GH_Curve or GH_Mesh shares its
        /// geometry with the original, whereas Grasshopper's curve and mesh goo copy the geometry
        /// on Duplicate.
        /// </summary>
        public override IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
    }

    public class GH_Number : GH_Builtin<double> { public GH_Number() { } public GH_Number(double value) { Value = value; } }
    public class GH_Integer : GH_Builtin<int> { }
    public class GH_Boolean : GH_Builtin<bool> { }
    public class GH_String : GH_Builtin<string> { public GH_String() { } public GH_String(string value) { Value = value; } }
    public class GH_Vector : GH_Builtin<Vector3d> { }
    public class GH_Point : GH_Builtin<Point3d> { }
    public class GH_Plane : GH_Builtin<Plane> { public GH_Plane() { } public GH_Plane(Plane value) { Value = value; } }
    public class GH_Interval : GH_Builtin<Interval> { }
    public class GH_Line : GH_Builtin<Line> { }
    public class GH_Colour : GH_Builtin<Color> { }
    public class GH_Curve : GH_Builtin<Curve> { public GH_Curve() { } public GH_Curve(Curve value) { Value = value; } }
    public class GH_Mesh : GH_Builtin<Mesh> { public GH_Mesh() { } public GH_Mesh(Mesh value) { Value = value; } }

    /// <summary>Conversions between goo and plain values, as the canvas makes them.</summary>
    public static class GH_Convert
    {
        /// <summary>Turns data into the goo type <paramref name="gooType"/>, or null when it can't.</summary>
        public static IGH_Goo ToGoo(object data, Type gooType)
        {
            if (data == null) return null;
            if (gooType.IsInstanceOfType(data)) return (IGH_Goo)data;
            object value = data is IGH_Goo goo ? goo.ScriptVariable() : data;
            if (gooType.IsInstanceOfType(value)) return (IGH_Goo)value;
            Type valueType = ValueType(gooType);
            if (valueType == null || !ToValue(value, valueType, out object converted)) return null;
            var result = (IGH_Goo)Activator.CreateInstance(gooType);
            gooType.GetProperty("Value").SetValue(result, converted);
            return result;
        }

        /// <summary>Turns a goo into the type a component asks for: the goo itself, a goo of another type, or a value.</summary>
        public static bool ToTarget(IGH_Goo goo, Type target, out object result)
        {
            result = null;
            if (goo == null) return false;
            if (target.IsInstanceOfType(goo)) { result = goo; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(target)) return (result = ToGoo(goo, target)) != null;
            return ToValue(goo.ScriptVariable(), target, out result);
        }

        static Type ValueType(Type gooType)
        {
            for (Type t = gooType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GH_Goo<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool ToValue(object value, Type target, out object result)
        {
            result = null;
            if (value == null) return false;
            if (target.IsInstanceOfType(value)) { result = value; return true; }
            var inv = CultureInfo.InvariantCulture;
            double number = 0;
            bool isNumber = value is double || value is int || value is bool ||
                (value is string s && double.TryParse(s, NumberStyles.Float, inv, out number));
            if (value is double d) number = d;
            if (value is int i) number = i;
            if (value is bool b) number = b ? 1 : 0;
            if (target == typeof(double) && isNumber) result = number;
            else if (target == typeof(int) && isNumber) result = (int)Math.Round(number, MidpointRounding.AwayFromZero);
            else if (target == typeof(bool) && value is string text && bool.TryParse(text, out bool flag)) result = flag;
            else if (target == typeof(bool) && isNumber) result = number != 0;
            else if (target == typeof(string)) result = value is IFormattable f ? f.ToString(null, inv) : value.ToString();
            else if (target == typeof(Vector3d) && value is Point3d p) result = new Vector3d(p);
            else if (target == typeof(Point3d) && value is Vector3d v) result = new Point3d(v);
            return result != null;
        }
    }
}
