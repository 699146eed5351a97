/*
 * Holds a mutable complex number whose equality and implicit conversion to double both use only
 * its magnitude. For example, (3, 4), (0, 5) and (-5, 0) are all equal, and each converts to 5. A
 * double converts to a complex number with a zero imaginary part.
 */
using System;

namespace Brimeto.Rw.Core.VectorMath
{
  public sealed class Complex : IEquatable<Complex>
  {
    public Complex(double real, double imaginary)
    {
      this.Real = real;
      this.Imaginary = imaginary;
    }

    public double Real { get; set; }

    public double Imaginary { get; set; }

    public static Complex Conjugate(Complex value)
    {
      return new Complex(value.Real, -value.Imaginary);
    }

    public static double Abs(Complex value)
    {
      return Math.Sqrt(value.Real * value.Real + value.Imaginary * value.Imaginary);
    }

    public bool Equals(Complex other)
    {
      return !ReferenceEquals(other, null) && Abs(this).Equals(Abs(other));
    }

    public static implicit operator double(Complex c)
    {
      return Complex.Abs(c);
    }

    public static implicit operator Complex(double d)
    {
      return new Complex(d, 0);
    }
  }
}
