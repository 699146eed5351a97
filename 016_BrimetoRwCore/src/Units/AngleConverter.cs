/*
 * Converts Angle values to and from text, and to an InstanceDescriptor for designer code
 * generation; deriving from ExpandableObjectConverter also lets a property grid expand the struct.
 * Text is parsed through UnitDisplayStyle with radians as the display unit, so a bare number means
 * radians and a rad, ° or gon suffix selects that unit instead. Text output comes from
 * Angle.ToString().
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace Brimeto.Rw.Core.Units {
    public class AngleConverter : ExpandableObjectConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            // We can only handle strings
            if ( sourceType == typeof( string ) ) return true;

            return base.CanConvertFrom( context, sourceType );
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if ( value is string stringValue ) {
                try {
                    // TryParse returns the value already converted to radians, e.g. "90 °" yields
                    // about 1.5708. Text that does not parse gives Angle.Undefined rather than an
                    // exception, and only exceptions thrown while parsing are wrapped in
                    // ArgumentException.
                    if ( ! new UnitDisplayStyle( Unit.Rad, 0 ).TryParse( value.ToString(), out double result ) ) return Angle.Undefined;
                    return Angle.FromRad( result );
                } catch ( Exception exception ) {
                    throw new ArgumentException( "Unable to convert " + value + " to Angle!", exception );
                }
            }

            return base.ConvertFrom( context, culture, value );
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            if ( destinationType == typeof( string ) ) return true;
            if ( destinationType == typeof( InstanceDescriptor ) ) return true;

            return base.CanConvertTo( context, destinationType );
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            if ( value is Angle angle ) {
                if ( destinationType == typeof( string ) ) {
                    try {
                        return angle.ToString();
                    } catch ( Exception exception ) {
                        throw new ArgumentException( "Unable to convert " + angle + " to String!", exception );
                    }
                }
            }

            if ( value is Angle descriptorAngle ) {
                if ( destinationType == typeof( InstanceDescriptor ) ) {
                    // The descriptor names the public static FromRad method with Rad as its only
                    // argument, so generated code rebuilds the angle through that factory.
                    var ci = typeof( Angle ).GetMethod( "FromRad", BindingFlags.Static | BindingFlags.Public );
                    var parameterItems = new object[] { descriptorAngle.Rad };
                    return new InstanceDescriptor( ci, parameterItems );
                }
            }

            // Everything else, including values that are not an Angle, goes to the base converter.
            return base.ConvertTo( context, culture, value, destinationType );
        }
    }
}
