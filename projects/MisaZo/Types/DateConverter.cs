/*
 * Converts between strings and Date values for component-model type conversion, and describes a
 * Date as a call to its (year, month, day) constructor for designer serialization. A blank string
 * maps to Date.MinValue, and Date.MinValue maps back to an empty string, so the empty value
 * round-trips. Other values are parsed or formatted with culture date formats.
 */
using System;
using System.ComponentModel; // TypeConverter
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection; // ConstructorInfo

namespace MisaZo.Types
{
    public class DateConverter : TypeConverter
    {
        public DateConverter()
        {
        }

        #region TypeConverter overrides


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // The base converter already reports string as a target; this adds InstanceDescriptor.
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string dateString))
            {
                return base.ConvertFrom(context, culture, value);
            }

            dateString = dateString.Trim();
            if (dateString.Length == 0)
            {
                return Date.MinValue;
            }

            try
            {
                DateTimeFormatInfo formatInfo = null;
                if (culture != null)
                {
                    // When the culture supplies a DateTimeFormatInfo, parsing uses it; otherwise
                    // Date.Parse receives the culture itself, which may be null.
                    formatInfo = (DateTimeFormatInfo)culture.GetFormat(typeof(DateTimeFormatInfo));
                }

                return formatInfo == null ? Date.Parse(dateString, culture) : Date.Parse(dateString, formatInfo);
            }
            catch (FormatException e)
            {
                // A parse failure is rethrown as a FormatException with "ConvertInvalidPrimitive"
                // as its message and the original as the inner exception. Other exception types
                // pass through.
                throw new FormatException("ConvertInvalidPrimitive", e);
            }
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is Date date)
            {
                if (destinationType == typeof(string))
                {
                    if (date == Date.MinValue)
                    {
                        return string.Empty;
                    }

                    // If the culture we are using is the invariant culture,
                    // we will return a date as YYYY-MM-DD.

                    if (culture == null)
                    {
                        culture = CultureInfo.CurrentCulture;
                    }
                    DateTimeFormatInfo DTFormatInfo = (DateTimeFormatInfo)culture.GetFormat(typeof(DateTimeFormatInfo));
                    string format;
                    // CultureInfo is compared by reference here, so only the InvariantCulture
                    // instance itself gets the fixed yyyy-MM-dd form.
                    if (culture == CultureInfo.InvariantCulture)
                    {
                        return date.ToString("yyyy-MM-dd", culture);
                    }
                    else
                    {
                        // The pattern comes from the given culture's ShortDatePattern, while
                        // CurrentCulture is passed as the format provider.
                        format = DTFormatInfo.ShortDatePattern;
                        return date.ToString(format, CultureInfo.CurrentCulture);
                    }


                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    // If Date has no (int, int, int) constructor, control falls to the base call,
                    // which throws NotSupportedException for this target.
                    ConstructorInfo ci = typeof(Date).GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int) });
                    if (ci != null)
                    {
                        return new InstanceDescriptor(ci, new object[] { date.Year, date.Month, date.Day });
                    }
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion
    }

}
