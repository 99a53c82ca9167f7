/*
 * Pairs a Guid with its display text, and optionally the DataRowView it came from, so controls
 * that show the object display the text while code reads back the Guid. GuavaDomainConverter lets
 * the Windows Forms designer write domain objects into generated code. For each domain type it
 * recognizes, it picks a public constructor and the arguments that rebuild the same settings,
 * wrapped in an InstanceDescriptor. Bounded numeric domains get the parameterless constructor when
 * neither bound is set and the two-bound constructor otherwise. Any other value or target type
 * goes to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace GuavaData.Domain
{
    /// <summary>
    /// Fields are set only in the constructors and exposed through read-only properties, so an
    /// instance does not change after construction.
    /// </summary>
    [Serializable]
    public class AnnotatedGuid
    {
        Guid g;
        string s;
        /// <summary>
        /// Stays null when the two-argument constructor is used, so callers of RowData must handle
        /// null.
        /// </summary>
        DataRowView drv;
        public AnnotatedGuid(Guid g, string s)
        {
            this.g = g;
            this.s = s;
        }

        public AnnotatedGuid(Guid g, string s, DataRowView drv)
        {
            this.g = g;
            this.s = s;
            this.drv = drv;
        }

        /// <summary>
        /// Returns the label so list and combo controls that call ToString show the text instead of
        /// the Guid; a null label yields null.
        /// </summary>
        public override string ToString()
        {
            return s;
        }

        /// <summary>
        /// Object is the identifier and View the label; neither constructor checks them for null or
        /// empty.
        /// </summary>
        public Guid Object { get { return g; } }
        public string View { get { return s; } }
        public DataRowView RowData { get { return drv; } }
    }

    public class GuavaDomainConverter : TypeConverter
    {
        /// <summary>
        /// Reports InstanceDescriptor as a possible target for any value; ConvertTo still hands
        /// values it does not recognize to the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                if (value is String)
                {
                    String s = value as String;
                    // A Width of -1 selects the parameterless constructor; any other width, such
                    // as 50, is passed to the int constructor so the rebuilt domain keeps it.
                    if (s.Width == -1)
                    {
                        ConstructorInfo ci2 = typeof(String).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(String).GetConstructor(new Type[] { typeof(int) });
                        return new InstanceDescriptor(ci2, new object[] { s.Width });
                    }
                }
                
                if (value is Boolean)
                {
                    ConstructorInfo ci2 = typeof(Boolean).GetConstructor(new Type[0]);
                    return new InstanceDescriptor(ci2, new object[0]);
                }

                if (value is DateTime)
                {
                    ConstructorInfo ci2 = typeof(DateTime).GetConstructor(new Type[0]);
                    return new InstanceDescriptor(ci2, new object[0]);
                }

                if (value is UniqueIdentifier)
                {
                    ConstructorInfo ci2 = typeof(UniqueIdentifier).GetConstructor(new Type[0]);
                    return new InstanceDescriptor(ci2, new object[0]);
                }

                // Both the table name and the view string are passed on, so the rebuilt lookup
                // points at the same table with the same display.
                if (value is Lookup)
                {
                    Lookup l = value as Lookup;
                    string s1 = l.TableName;
                    string s2 = l.View;
                    ConstructorInfo ci2 = typeof(Lookup).GetConstructor(new Type[] { typeof(string), typeof(string) });
                    return new InstanceDescriptor(ci2, new object[] { s1, s2 });
                }

                // The parameterless constructor is chosen only when both bounds are null; for
                // example Min 1 and Max null still selects the two-argument constructor with
                // arguments 1 and null.
                if (value is TinyInteger)
                {
                    TinyInteger ti = value as TinyInteger;
                    byte? min = ti.Min;
                    byte? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(TinyInteger).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        // The parameter types must match the declared Nullable<byte> signature
                        // exactly, or GetConstructor returns null.
                        ConstructorInfo ci2 = typeof(TinyInteger).GetConstructor(new Type[] { typeof(Nullable<byte>), typeof(Nullable<byte>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                // SmallInteger, Integer, BigInteger, Single, Double and Decimal repeat the
                // TinyInteger pattern with short, int, long, float, double and decimal bounds.
                if (value is SmallInteger)
                {
                    SmallInteger ti = value as SmallInteger;
                    short? min = ti.Min;
                    short? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(SmallInteger).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(SmallInteger).GetConstructor(new Type[] { typeof(Nullable<short>), typeof(Nullable<short>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                if (value is Integer)
                {
                    Integer ti = value as Integer;
                    int? min = ti.Min;
                    int? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(Integer).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(Integer).GetConstructor(new Type[] { typeof(Nullable<int>), typeof(Nullable<int>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                if (value is BigInteger)
                {
                    BigInteger ti = value as BigInteger;
                    long? min = ti.Min;
                    long? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(BigInteger).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(BigInteger).GetConstructor(new Type[] { typeof(Nullable<long>), typeof(Nullable<long>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                if (value is Single)
                {
                    Single ti = value as Single;
                    float? min = ti.Min;
                    float? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(Single).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(Single).GetConstructor(new Type[] { typeof(Nullable<float>), typeof(Nullable<float>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                // Double here is this namespace's domain class, which shadows System.Double, so
                // the as-cast and the Min and Max properties refer to that class.
                if (value is Double)
                {
                    Double ti = value as Double;
                    double? min = ti.Min;
                    double? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(Double).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(Double).GetConstructor(new Type[] { typeof(Nullable<double>), typeof(Nullable<double>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                if (value is Decimal)
                {
                    Decimal ti = value as Decimal;
                    decimal? min = ti.Min;
                    decimal? max = ti.Max;
                    if ((min == null) && (max == null))
                    {
                        ConstructorInfo ci2 = typeof(Decimal).GetConstructor(new Type[0]);
                        return new InstanceDescriptor(ci2, new object[0]);
                    }
                    else
                    {
                        ConstructorInfo ci2 = typeof(Decimal).GetConstructor(new Type[] { typeof(Nullable<decimal>), typeof(Nullable<decimal>) });
                        return new InstanceDescriptor(ci2, new object[] { min, max });
                    }
                }

                if (value is Enumerated)
                {
                    Enumerated e = value as Enumerated;
                    // The list is copied to an array because the constructor takes string[]; the
                    // array is wrapped in an object[] so it binds as the single argument instead
                    // of being spread into several.
                    List<string> items = e.Items;
                    ConstructorInfo ci2 = typeof(Enumerated).GetConstructor(new Type[] { typeof(string[]) });
                    return new InstanceDescriptor(ci2, new object[] { items.ToArray() });
                }
            }
            // Reached for other destination types and for unhandled values; the base converter
            // handles conversion to string and throws NotSupportedException for targets it cannot
            // produce.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

}
