/*
 * Converts distances between metres and a chosen display unit and formats them as text, using the
 * same five-field config string as the angle units. DistanceUnit keeps the extension, a factor of
 * units per metre, a count of decimals to drop and a NumberFormatInfo. The decimal separator of
 * that NumberFormatInfo is kept in step with decSeparator. Each subclass only sets these values in
 * its constructor and reports a DistEnum. Values go out by multiplying, through GetValue or
 * GetValueAsString, and come back by dividing, through GetMetricValue.
 */
using System;
using System.Globalization;
using Veldemex.Units.Interfaces;

namespace Veldemex.Units
{
    [Serializable]
    public abstract class DistanceUnit : IUnitConverter
    {
        /// <summary>
        /// Shared formatting info; subclass constructors replace it with a clone of the caller's
        /// instance.
        /// </summary>
        protected NumberFormatInfo m_Nfi = new NumberFormatInfo();

        protected string extension = "m";
        protected double conversionFactor = 1.0;
        protected int decRedCount = 0;
        private string decSeparator = ".";

        protected DistanceUnit()
        {
        }

        public abstract DistEnum DistUnitEnum { get; }
        public abstract DistanceUnit Clone();

        /// <summary>
        /// Multiplies by the factor: 1.5 m in MilliMeterUnit gives 1500.
        /// </summary>
        public double GetValue(double metricValue)
        {
            return metricValue * conversionFactor;
        }

        /// <summary>
        /// NaN equals NaN under Double.Equals, so NaN input returns NaN. Otherwise the decimals are
        /// reduced by decRedCount, and Math.Round, which rounds midpoints to even, is applied.
        /// MilliMeterUnit with 1.23456 m and 4 decimals keeps 1 decimal: 1234.6.
        /// </summary>
        public double GetValue(double metricValue, int metricDecimals)
        {
            double val = GetValue(metricValue);
            if (!val.Equals(Double.NaN))
            {
                int p = metricDecimals - decRedCount;
                if (p < 0) p = 0;
                return Math.Round(val, p);
            }
            return Double.NaN;
        }

        public double GetMetricValue(double value)
        {
            return value / conversionFactor;
        }

        public double GetMetricValue(String value)
        {
            return Format.ToDouble(value.Replace(extension, "")) / conversionFactor;
        }


        /// <summary>
        /// The decimals count refers to the metric value. With MilliMeterUnit, 3 metric decimals
        /// become 0, so 1.2346 m gives 1235mm.
        /// </summary>
        public string GetValueAsString(double metricValue, int metricDecimals, bool addExtension)
        {
            int p = metricDecimals - decRedCount;

            if (p < 0) p = 0;
            if (addExtension)
            {
                return decPlaces(metricValue * conversionFactor, p) + extension;
            }
            else
            {
                return decPlaces(metricValue * conversionFactor, p);
            }
        }

        public string GetValueAsString(double metricValue, int metricDecimals)
        {
            return GetValueAsString(metricValue, metricDecimals, false);
        }

        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        public string DecimalSeparator
        {
            get { return decSeparator; }
            // Also writes the separator into m_Nfi so both stay equal; a null m_Nfi is skipped.
            set
            {
                decSeparator = value;
                if (m_Nfi != null)
                {
                    m_Nfi.NumberDecimalSeparator = decSeparator;
                }
            }
        }

        public double ConversionFactor => conversionFactor;

        public int DecRedCount
        {
            get { return decRedCount; }
            set { decRedCount = value; }
        }

        /// <summary>
        /// Copies decSeparator into m_Nfi before every format, so a separator changed directly on
        /// the NumberFormatInfo is overwritten here.
        /// </summary>
        private string decPlaces(double val, int decPl)
        {
            m_Nfi.NumberDecimalSeparator = decSeparator;
            string format = "F" + decPl.ToString();
            return val.ToString(format, m_Nfi);
        }

        /// <summary>
        /// The setter keeps a writable copy of the given instance and takes its separator, so
        /// later changes to that instance do not affect this unit.
        /// </summary>
        public NumberFormatInfo NumberFormatInfo
        {
            get { return m_Nfi; }
            set
            {
                m_Nfi = (NumberFormatInfo)value?.Clone();
                if (m_Nfi != null) { decSeparator = m_Nfi.NumberDecimalSeparator; }
            }
        }

        /// <summary>
        /// Same layout as the angle config string, e.g. full type name=m=1=0=. for a default
        /// MeterUnit.
        /// </summary>
        public string ToConfigString()
        {
           var nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };

            string name = "";
            name = this.GetType().FullName;

            return String.Format("{0}={1}={2}={3}={4}", name, extension, conversionFactor.ToString(nfi), decRedCount, decSeparator);
        }

        /// <summary>
        /// Same rules as the angle version: five fields, first field ignored, true on field count
        /// alone, unparsable numbers keep the old value. decSeparator is set without touching
        /// m_Nfi, but decPlaces copies it across at the next format.
        /// </summary>
        public bool FromConfigString(string value)
        {
            bool result = false;

            string[] vals = value.Split('=');

            if (vals.Length == 5)
            {
                var nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
                var ns = NumberStyles.Number;

                result = true;

                extension = vals[1];
                if (result == Double.TryParse(vals[2], ns, nfi, out double d))
                {
                    conversionFactor = d;
                }
                if (Int32.TryParse(vals[3], out var i))
                {
                    decRedCount = i;
                }
                decSeparator = vals[4];

            }

            return result;
        }

        public double GetBaseValue(string value)
        {
            return GetMetricValue(value);
        }

    };


    [Serializable]
    public class FootUnit : DistanceUnit
    {
        public FootUnit(NumberFormatInfo nfi)
        {
            // Cloning gives a writable copy, so later separator changes never touch the caller's
            // instance or a read-only culture instance.
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            extension = "ift";
            conversionFactor = 3.280839895013123;
            // decRedCount 1 turns 3 metric decimals into 2 decimals of this unit.
            decRedCount = 1;
        }

        public FootUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.FEET;

        public override DistanceUnit Clone()
        {
            // The new unit gets its own copy of the format info and copies the extension, factor,
            // decRedCount and separator.
            return new FootUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };


    [Serializable]
    public class InchUnit : DistanceUnit
    {
        public InchUnit(NumberFormatInfo nfi)
        {
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            extension = "in";
            conversionFactor = 39.37007874015748;
            decRedCount = 2;
        }

        public InchUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.FEET;

        public override DistanceUnit Clone()
        {
            return new InchUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };


    [Serializable]
    public class MeterUnit : DistanceUnit
    {
        public MeterUnit(NumberFormatInfo nfi)
        {
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            extension = "m";
            conversionFactor = 1.0;
            decRedCount = 0;
        }

        public MeterUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.METRIC;

        public override DistanceUnit Clone()
        {
            return new MeterUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };


    [Serializable]
    public class MilliMeterUnit : DistanceUnit
    {
        public MilliMeterUnit(NumberFormatInfo nfi)
        {
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            extension = "mm";
            conversionFactor = 1000.0;
            // decRedCount 3 offsets the factor of 1000, so 3 metric decimals give whole
            // millimetres.
            decRedCount = 3;
        }

        public MilliMeterUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.METRIC;

        public override DistanceUnit Clone()
        {
            return new MilliMeterUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };


    [Serializable]
    public class SurveyFootUnit : DistanceUnit
    {
        public SurveyFootUnit(NumberFormatInfo nfi)
        {
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            extension = "sft";
            conversionFactor = 3.2808333333333333;
            decRedCount = 0;
        }

        public SurveyFootUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.US_FEET;

        public override DistanceUnit Clone()
        {
            return new SurveyFootUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };

    [Serializable]
    public class SurveyInchUnit : DistanceUnit
    {
        public SurveyInchUnit(NumberFormatInfo nfi)
        {
            m_Nfi = (NumberFormatInfo)nfi.Clone();
            // Uses the same extension as InchUnit, so GetMetricValue strips the same text for
            // both.
            extension = "in";
            conversionFactor = 39.37;
            decRedCount = 1;
        }

        public SurveyInchUnit() :
            this(new NumberFormatInfo())
        {
        }

        public override DistEnum DistUnitEnum => DistEnum.US_FEET;

        public override DistanceUnit Clone()
        {
            return new SurveyInchUnit(m_Nfi) { extension = this.extension, conversionFactor = this.conversionFactor, decRedCount = this.decRedCount, DecimalSeparator = this.DecimalSeparator };
        }

    };


}
