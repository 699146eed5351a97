/*
 * Wraps a double array as an n-dimensional vector with element-wise addition and subtraction,
 * scaling, a dot product through the * operator between two vectors, and equality with a fixed
 * tolerance. All arithmetic returns new instances, but the indexer writes into the stored array in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core.VectorMath
{
    public sealed class Vector : IEquatable<Vector>, IEnumerable<double>
    {
        private readonly double[] _content;

        public Vector(params double[] content)
        {
            // An array passed directly is stored as is, so later writes through the indexer and by
            // the caller affect each other.
            _content = content;
        }

        public Vector(int dimension)
        {
            _content = new double[dimension];
        }

        public Vector(Vector3D vector)
        {
            _content = vector.ToArray();
        }

        public Vector(Vector2D vector)
        {
            _content = vector.ToArray();
        }

        public int Dimension() 
        { 
            return _content.Length;
        }

        public Vector Normalize()
        {
            var result = new double[Dimension()];
            // The length comes from the dot product with itself; a zero vector gives 0/0 and so
            // NaN entries.
            var length = Math.Sqrt(this * this);
            for (var i = 0; i < Dimension(); i++)
            {
                result[i] = _content[i] / length;
            }

            return new Vector(result);
        }

        /// <summary>
        /// Converts to <see cref="Vector3D"/> if this vector is 3 dimensional else
        /// return <see cref="Vector3D.Undefined"/>.
        /// </summary>
        public Vector3D ToVector3D()
        {
            // Any dimension other than three, including zero, yields Vector3D.Undefined rather
            // than throwing.
            if (Dimension() != 3)
            {
                return Vector3D.Undefined;
            }

            
            return new Vector3D(_content);
        }

        public double this[int index]
        {
            get => _content[index];
            set => _content[index] = value;
        } //Get-set on indexes

        public static Vector operator +(Vector vector1, Vector vector2)
        {
            // The null test goes through the overloaded ==, which checks references first, so null
            // operands are caught here before Dimension() is called.
            if (vector1 == null || vector2 == null)
            {
                throw new ArgumentException("Trying to add a vector which is not defined");
            }

            if (vector1.Dimension() != vector2.Dimension())
            {                
                throw new InvalidOperationException("Vectors are not the same size and can not be added");
            }

            var result = new double[vector1.Dimension()];
            for (var i = 0; i < vector1.Dimension(); i++)
            {
                result[i] = vector1[i] + vector2[i];
            }

            return new Vector(result);
        }

        public static Vector operator -(Vector vector1, Vector vector2)
        {
            if (vector1 == null || vector2 == null)
            {
                throw new ArgumentException("Trying to substract a vector which is not defined");
            }
            if (vector1.Dimension() != vector2.Dimension())
            {
                throw new InvalidOperationException("Vectors are not the same size and can not be substracted");
            }
            double[] result = new double[vector1.Dimension()];
            for (int i = 0; i < vector1.Dimension(); i++)
            {
                result[i] = vector1[i] - vector2[i];
            }
            return new Vector(result);
        }

        public static Vector operator *(Vector vector, double scalar)
        {
            if (vector==null)
            {
                throw new ArgumentException("Trying to add a vector which is not defined");
            }
            double[] result = new double[vector.Dimension()];
            for (int i = 0; i < vector.Dimension(); i++)
            {
                result[i] = vector[i]*scalar;
            }
            return new Vector(result);
        }

        public static Vector operator *(double scalar, Vector vector)
        {
            // Scalar-first multiplication forwards to the vector-first form, so both orders share
            // its null check.
            return vector*scalar;
        }

        /// <summary>
        /// Two vectors multiply to their scalar dot product, not a vector; e.g. (1,2,3) * (4,5,6) =
        /// 32.
        /// </summary>
        public static double operator *(Vector v1, Vector v2)
        {
            if (v1 == null || v2 == null)
            {
                throw new ArgumentNullException();
            }

            if (v1.Dimension() != v2.Dimension())
            {
                throw new InvalidOperationException("Cannot multiply two vectors of different dimension");
            }
            double result = 0;
            for (int i = 0; i < v1.Dimension(); i++)
            {
                result += v1[i]*v2[i];
            }
            return result;
        }

        public static bool operator ==(Vector v1, Vector v2)
        {
            // Casting to object compares references, which keeps these null tests from calling
            // this operator again.
            var arev1 = (object)v1 == null;
            var arev2 = (object)v2 == null;
            if (arev1 && arev2) return true;
            if (arev1 || arev2) return false;

            if (v1.Dimension() != v2.Dimension()) return false;
            for (var i = 0; i<v1.Dimension(); i++)
            {
                // Entries count as equal within 1e-6 absolute, so (1, 2) equals (1.0000005, 2) but
                // not (1.00001, 2); vectors of different dimensions are never equal.
                if (Math.Abs(v1[i] - v2[i]) > 1e-6) return false;
            }

            return true;
        }

        public static bool operator !=(Vector v1, Vector v2)
        {
            return !(v1 == v2);
        }

        public bool Equals(Vector other)
        {
            return this == other;
        }

        public IEnumerator<double> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        private IEnumerable<double> Enumerate()
        {
            // Select wraps the array, so callers enumerate the values without getting the array
            // itself.
            return _content.Select(item => item);
        }

        
        public override bool Equals(object obj)
        {
            
            if (obj == null)
            {
                return false;
            }
            
            // Reference equality returns true at once; an object that is not a Vector becomes null
            // through as and so compares unequal.
            if ((object)this == obj)
            {
                return true;
            }
            
            return Equals(obj as Vector);
        }
        
        public override int GetHashCode()
        {
            if (_content == null) return 0;
            return _content.Length;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
