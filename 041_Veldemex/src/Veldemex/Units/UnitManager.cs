/*
 * Holds the unit set used to format survey values: a big and a small distance unit plus one angle
 * unit, built from enums, from supplied objects, from a copy, or from a saved string. Every setter
 * that builds units from an enum reads the current decimal separator first and puts it back on the
 * new units, so changing a unit keeps the separator. ToConfigString and FromConfigString turn the
 * three unit types into a '?'-separated string of type names and back. UnitManagerTypeConverter
 * exposes that string form to TypeConverter-based code. Equality and the feet check compare the
 * units' enum values, not the unit objects.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Veldemex.Units
{
    /// <summary>
    /// The converter attribute lets TypeConverter-based code, such as property grids and settings,
    /// store an instance as its config string.
    /// </summary>
    [TypeConverter(typeof(UnitManagerTypeConverter))]
    public class UnitManager
    {
        /*******************************************************************************************
         * VARIABLES
         *******************************************************************************************/
        private DistanceUnit bigDistanceUnit;
        /// <summary>
        /// The small unit goes with the big one: inch for feet, millimetre for metre, and the same
        /// survey-foot type for US feet.
        /// </summary>
        private DistanceUnit smallDistanceUnit;
        /// <summary>
        /// Only one angle unit is kept, and the AngleUnit property returns it.
        /// </summary>
        private AngleUnit    bigAngleUnit;
        /*******************************************************************************************
         * CONSTRUCTOR
         *******************************************************************************************/

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        /// <param name="angleUnit">An enum how to instantiate this angle unit</param>
        public UnitManager(DistEnum distUnit, AngleEnum angleUnit) : this(distUnit, angleUnit, DefaultNfi)
        {

        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        /// <param name="angleUnit">An enum how to instantiate this angle unit</param>
        /// <param name="nfi">A NumberformatInfo object</param>
        public UnitManager(DistEnum distUnit, AngleEnum angleUnit, NumberFormatInfo nfi)
        {
            // The distance units are built first because SetAngleUnit copies its decimal separator
            // from BigDistanceUnit. On a new instance that unit is still null, so both distance
            // units get "." and the angle unit then gets the same.
            SetDistanceUnit(distUnit, nfi);
            SetAngleUnit(angleUnit);
        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        /// <param name="angleUnit">An enum how to instantiate this angle unit</param>
        /// <param name="decSeperator">The string for the decimal Seperator e.g "," or "."</param>
        public UnitManager(DistEnum distUnit, AngleEnum angleUnit, string decSeperator) : this(distUnit, angleUnit, decSeperator, DefaultNfi)
        {

        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        /// <param name="angleUnit">An enum how to instantiate this angle unit</param>
        /// <param name="decSeperator">The string for the decimal Seperator e.g "," or "."</param>
        public UnitManager(DistEnum distUnit, AngleEnum angleUnit, string decSeperator, NumberFormatInfo nfi)
        {
            SetDistanceUnit(distUnit, nfi);
            SetAngleUnit(angleUnit);
            // This is applied last so it overrides the "." that the two Set calls spread; a null
            // or empty decSeperator is ignored by the setter, and "." stays.
            DecimalSeperator = decSeperator;
        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        public UnitManager(DistEnum distUnit) : this(distUnit, DefaultNfi)
        {

        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="distUnit">An enum how to instantiate this distance unit</param>
        /// <param name="nfi">A NumberformatInfo object</param>
        public UnitManager(DistEnum distUnit, NumberFormatInfo nfi) : this(distUnit, AngleEnum.GON, nfi)
        {

        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        public UnitManager() : this(NumberFormatInfo.CurrentInfo)
        {
        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="nfi">>A NumberformatInfo object</param>
        public UnitManager(NumberFormatInfo nfi)
        {
            // Unlike the enum constructors, this path never sets DecimalSeparator, so the units
            // keep whatever separator their own constructors gave them.
            SetDefaultDistanceUnits(nfi);
            SetDefaultAngleUnits();
        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="bigDistanceUnit">Some object of type DistanceUnit</param>
        /// <param name="smallDistanceUnit">Some object of type DistanceUnit</param>
        /// <param name="bigAngleUnit">Some object of type AngleUnit</param>
        public UnitManager(DistanceUnit bigDistanceUnit,
            DistanceUnit smallDistanceUnit,
            AngleUnit bigAngleUnit)
        {
            // The objects are stored as given, so the caller still holds the same references and
            // later changes to them show up here; no separator is synchronised.
            this.bigDistanceUnit = bigDistanceUnit;
            this.smallDistanceUnit = smallDistanceUnit;
            this.bigAngleUnit = bigAngleUnit;
        }

        /// <summary>
        /// Constructor for the class UnitManager
        /// </summary>
        /// <param name="unitmanager">An instance of the class UnitManager</param>
        public UnitManager(UnitManager unitmanager)
        {
            // Each unit comes from Clone on the source's unit, so unitmanager must be non-null and
            // have all three units set, or this throws NullReferenceException.
            this.bigDistanceUnit = unitmanager.BigDistanceUnit.Clone();
            this.smallDistanceUnit = unitmanager.SmallDistanceUnit.Clone();
            this.bigAngleUnit = unitmanager.AngleUnit.Clone();
        }

        /*******************************************************************************************
         * PROPERTIES
         *******************************************************************************************/

        /// <summary>
        /// Gets the bigdistanceunit.
        /// </summary>
        /// <value>The big DistanceUnit.</value>
        public DistanceUnit BigDistanceUnit
        {
            get { return bigDistanceUnit; }
        }

        /// <summary>
        /// Gets the small distance unit.
        /// </summary>
        /// <value>The small DistanceUnit.</value>
        public DistanceUnit SmallDistanceUnit
        {
            get { return smallDistanceUnit; }
        }


        /*******************************************************************************************
         * METHODES
         *******************************************************************************************/

        /// <summary>
        /// Gets the angle unit.
        /// </summary>
        /// <value>The angle unit.</value>
        public AngleUnit AngleUnit
        {
            get { return bigAngleUnit; }
        }
        
        /// <summary>
        /// Sets the distance unit.
        /// </summary>
        /// <param name="distUnit">The distance unit.</param>
        public void SetDistanceUnit(DistEnum distUnit)
        {
            // Passes the number format of the current big distance unit, so switching units keeps
            // the same number format.
            SetDistanceUnit(distUnit, Nfi);
        }

        /// <summary>
        /// Gets the NumberformatInfo object of the value of the current dist unit
        /// </summary>
        /// <value>The nfi.</value>
        private NumberFormatInfo Nfi
        {
            get
            {
                // This is null only before the first unit is set, as in the constructors; then the
                // current culture's format is used.
                if (BigDistanceUnit != null)
                {
                    return BigDistanceUnit.NumberFormatInfo;
                }

                return DefaultNfi;
            }
        }

        /// <summary>
        /// Gets the default nfi.
        /// </summary>
        /// <value>The default nfi.</value>
        private static NumberFormatInfo DefaultNfi
        {
            // Read on every call, so it follows the calling thread's culture at that moment.
            get { return NumberFormatInfo.CurrentInfo; }
        }

        /// <summary>
        /// Sets the distance unit.
        /// </summary>
        /// <param name="distUnit">The distance unit.</param>
        /// <param name="nfi">The NumberFormatInfo object</param>
        public void SetDistanceUnit(DistEnum distUnit, NumberFormatInfo nfi)
        {
            // Read before the units are replaced, because the getter takes it from the big unit
            // that the branches below overwrite.
            string oldDecSeperator = DecimalSeperator;

            if (distUnit == DistEnum.FEET)
            {
                this.bigDistanceUnit = new FootUnit(nfi);
                this.smallDistanceUnit = new InchUnit(nfi);
            }
            else if (distUnit == DistEnum.US_FEET)
            {
                this.bigDistanceUnit = new SurveyFootUnit(nfi);
                // US feet use the survey-foot type for both the big and the small unit.
                this.smallDistanceUnit = new SurveyFootUnit(nfi);
            }
            else
            {
                // Any other enum value, metric included, falls back to metre and millimetre.
                SetDefaultDistanceUnits(nfi);
            }

            // Puts the earlier separator back on both new units; for example, a manager showing
            // ',' in metres still shows ',' after switching to feet.
            this.bigDistanceUnit.DecimalSeparator = oldDecSeperator;
            this.smallDistanceUnit.DecimalSeparator = oldDecSeperator;
        }

        /// <summary>
        /// Sets the big distance unit
        /// </summary>
        /// <param name="distUnit">a object of the class distance unit</param>
        public void SetBigDistanceUnit(DistanceUnit distUnit)
        {
            // Stores the object without touching its decimal separator, so it can differ from the
            // small and angle units afterwards.
            this.bigDistanceUnit = distUnit;
        }

        /// <summary>
        /// Sets the small distance unit.
        /// </summary>
        /// <param name="distUnit">a object of the class distance unit</param>
        public void SetSmallDistanceUnit(DistanceUnit distUnit)
        {
            this.smallDistanceUnit = distUnit;
        }

        /// <summary>
        /// Sets the angle unit.
        /// </summary>
        /// <param name="angleUnit">a object of the class angle unit</param>
        public void SetAngleUnit(AngleUnit angleUnit)
        {
            // Stored as given, with no separator copied in.
            this.bigAngleUnit = angleUnit;
        }

        /// <summary>
        /// Sets the angle unit.
        /// </summary>
        /// <param name="angleUnit">The angle unit.</param>
        public void SetAngleUnit(AngleEnum angleUnit)
        {
            if (angleUnit == AngleEnum.DEGREE)
            {
                this.bigAngleUnit = new DegUnit();
            }
            else if (angleUnit == AngleEnum.DMS)
            {
                this.bigAngleUnit = new DmsUnit();

            }
            else
            {
                // Any other value, gon included, gives the gon unit.
                SetDefaultAngleUnits();
            }

            // The angle unit takes its separator from the big distance unit, or "." when no
            // distance unit exists yet.
            this.AngleUnit.DecimalSeparator = DecimalSeperator;
        }

        /// <summary>
        /// Gets or sets the decimal for the current units seperator.
        /// </summary>
        /// <value>The decimal seperator.</value>
        public string DecimalSeperator
        {
            get
            {
                // The big distance unit sets the separator for the whole manager; "." is returned
                // only while it is null.
                return BigDistanceUnit != null ? BigDistanceUnit.DecimalSeparator : ".";
            }
            set
            {
                // Null or empty values are ignored, so all three units keep their current
                // separator.
                if (!string.IsNullOrEmpty(value))
                {
                    if (BigDistanceUnit != null)
                    {
                        BigDistanceUnit.DecimalSeparator = value;
                    }

                    if (SmallDistanceUnit != null)
                    {
                        SmallDistanceUnit.DecimalSeparator = value;
                    }

                    // Each unit is checked on its own because the setters and the unit-object
                    // constructor can leave any of them null.
                    if (AngleUnit != null)
                    {
                        AngleUnit.DecimalSeparator = value;
                    }
                }
            }
        }

        /// <summary>
        /// Transforms an configure string from 
        /// an instance of this class
        /// to an string 
        /// </summary>
        public string ToConfigString()
        {
            // '?' joins the three full type names, and FromConfigString splits on the same
            // character.
            string spacer = "?";

            // The order is big distance, small distance, angle. All three units must be set, or
            // GetType throws NullReferenceException.
            return bigDistanceUnit.GetType().FullName + spacer +
                   smallDistanceUnit.GetType().FullName + spacer +
                   bigAngleUnit.GetType().FullName;
        }

        /// <summary>
        /// Transforms an configure string from 
        /// an string to an instance of this class
        /// </summary>
        public bool FromConfigString(string fromString)
        {
            bool wasConversionSuccessfull = false;

            // fromString must not be null. For example, "A?B" splits into two parts, and the
            // method returns false with no unit changed.
            string[] fromStringParts = fromString.Split(new char[] { '?' });

            if (fromStringParts.Length == 3)
            {

                // Starts as true; each failing block below sets it back to false.
                wasConversionSuccessfull = true;

                try
                {
                    // Type.GetType with a name that has no assembly part searches only the
                    // executing assembly and mscorlib. An unknown name returns null, and
                    // CreateInstance then throws; a type with no parameterless constructor or a
                    // failed cast also throws, and all of these are caught below.
                    Type bigDistanceType = System.Type.GetType(fromStringParts[0]);
                    // Units made here come from their parameterless constructors, so their
                    // separator and number format are whatever those constructors set.
                    this.bigDistanceUnit = (DistanceUnit)Activator.CreateInstance(bigDistanceType);

                    Type smallDistanceType = System.Type.GetType(fromStringParts[1]);
                    this.smallDistanceUnit = (DistanceUnit)Activator.CreateInstance(smallDistanceType);
                }
                catch (Exception)
                {
                    // A failure in either distance part resets both distance units, even when the
                    // big one was already created.
                    SetDefaultDistanceUnits(Nfi);
                    wasConversionSuccessfull = false;
                }

                // The angle part is parsed on its own, so a bad angle name keeps good distance
                // units but still makes the result false.
                try
                {
                    Type angleType = System.Type.GetType(fromStringParts[2]);
                    this.bigAngleUnit = (AngleUnit)Activator.CreateInstance(angleType);
                }
                catch (Exception)
                {
                    SetDefaultAngleUnits();
                    wasConversionSuccessfull = false;
                }
            }

            // False also covers partial success; the type converter then discards the whole
            // instance.
            return wasConversionSuccessfull;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            UnitManager other = obj as UnitManager;

            // Calls the typed overload; an obj that is not a UnitManager becomes null there and
            // gives false.
            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="UnitManager" /> is equal to this instance.
        /// </summary>
        /// <param name="unitM">The <see cref="UnitManager" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="UnitManager" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(UnitManager unitM)
        {
            if (unitM == null)
            {
                return false;
            }

            // Compares the units' enum values rather than the objects, so separators and number
            // formats play no part; all three units must be set on both sides.
            return unitM.AngleUnit.AngleUnitEnum == AngleUnit.AngleUnitEnum &&
                   unitM.BigDistanceUnit.DistUnitEnum == BigDistanceUnit.DistUnitEnum &&
                   unitM.SmallDistanceUnit.DistUnitEnum == SmallDistanceUnit.DistUnitEnum;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap around instead of throwing when overflow
            // checking is on.
            unchecked
            {
                int result = BigDistanceUnit != null ? BigDistanceUnit.GetHashCode() : 0;
                result = (result * 397) ^ (SmallDistanceUnit != null ? SmallDistanceUnit.GetHashCode() : 0);
                // The angle part hashes its enum value, while the distance parts use the units'
                // own GetHashCode.
                result = (result * 397) ^ (AngleUnit != null ? AngleUnit.AngleUnitEnum.GetHashCode() : 0);

                return result;
            }
        }

        /// <summary>
        /// Sets the default distance units.
        /// </summary>
        /// <param name="nfi">The NumberFormatInfo object</param>
        private void SetDefaultDistanceUnits(NumberFormatInfo nfi)
        {
            // No separator is set here; the enum setters copy one in afterwards.
            this.bigDistanceUnit = new MeterUnit(nfi);
            this.smallDistanceUnit = new MilliMeterUnit(nfi);
        }

        /// <summary>
        /// Sets the default angle units.
        /// </summary>
        private void SetDefaultAngleUnits()
        {
            this.bigAngleUnit = new GonUnit();
        }

        /// <summary>
        /// Is this instance based feet counting
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is distance feet unit; otherwise, <c>false</c>.
        /// </value>
        public bool IsDistanceFeetUnit
        {
            get
            {
                // Looks only at the big unit, so both FEET and US_FEET count as feet.
                return (BigDistanceUnit.DistUnitEnum == DistEnum.FEET ||
                        BigDistanceUnit.DistUnitEnum == DistEnum.US_FEET);
            }
        }
    }

    /// <summary>
    /// Turns UnitManager instances into their config string and back for code that works through
    /// TypeConverter.
    /// </summary>
    public class UnitManagerTypeConverter : TypeConverter
    {
        /// <summary>
        /// A Boolean<see langword="true" /> if this converter can perform the 
        /// conversion; otherwise, <see langword="false" />.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type" /> that represents the type you want to convert from.</param>
        /// <returns>
        /// Returns <c>true</c>.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings can be read; any other source type is refused.
            return (sourceType == typeof(string));
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo" /> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object" /> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object" /> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Starts from metre, millimetre and gon in the current culture before the string
            // replaces the unit types.
            UnitManager um = new UnitManager();

            // value must be a string; any other object makes the cast throw InvalidCastException.
            bool wasConversionSuccessfull = um.FromConfigString((string)value);

            if (!wasConversionSuccessfull)
            {
                // Any failure, even one only in the angle part, yields null instead of a partly
                // converted manager.
                um = null;
            }

            return um;
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="T:System.Type" /> that represents the type you want to convert to.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only strings are offered as a target type.
            return (destinationType == typeof(String));
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object" /> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type" /> to convert the value parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object" /> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="destinationType" /> parameter is null.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertTo(ITypeDescriptorContext context,
                                     CultureInfo culture,
                                     object value,
                                     Type destinationType)
        {
            // Ignores destinationType and culture and always returns the config string; value must
            // be a UnitManager with all three units set.
            return ((UnitManager)value).ToConfigString();
        }
    }
}
