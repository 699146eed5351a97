/*
 * Models a tribrach that sits tilted on a trolley and builds the affine transforms between its
 * mount and the point on top of it. All geometry lives in one private pick-up point, which holds
 * the lower and upper heights, three distortion coefficients, and the inclination and gradient;
 * the outer properties only forward to it. An angle that was never set, or was set to
 * Angle.Undefined, is read from the first trolley the pick-upper finds. Both transforms throw
 * while either angle is still undefined. Subclasses only supply the five constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Tribrachs
{
    public abstract class GEDOTribrach20Base : ITribrach
    {
        /// <summary>
        /// This is the only connector. It is created once in the constructor and returned by both
        /// PupExtension and Connectors.
        /// </summary>
        private readonly TribrachPickUpPoint _pupCenter;

        private PickUpPoint _pup;

        public GEDOTribrach20Base(double ihu, double iho, double PolyA, double PolyB, double PolyC)
        {
            this._pupCenter = new TribrachPickUpPoint(
                this, 
                ihu, 
                iho, 
                PolyA, 
                PolyB, 
                PolyC);
        }

        public PickUpPoint PupExtension
        {
            get { return this._pupCenter; }
        }

        public PickUpPoint PickUpPoint
        {
            get
            {
                return this._pup;
            }
            set
            {
                // A repeated assignment does nothing. Otherwise the old point's PickUpee is
                // cleared while _pup is already null, and the new point is then attached to this
                // tribrach.
                if (this._pup != value)
                {
                    PickUpPoint previous = this._pup;

                    this._pup = null;
                    if (previous != null) previous.PickUpee = null;
                    this._pup = value;
                    if (this._pup != null) this._pup.PickUpee = this;
                }
            }
        }

        public ICollection<PickUpPoint> Connectors
        {
            get { return new List<PickUpPoint>() { this._pupCenter }; }
        }

        public double DhLower
        {
            get { return this._pupCenter.DhLower; }
        }

        public double DhUpper
        {
            get { return this._pupCenter.DhUpper; }
        }

        /// <summary>
        /// Setting a value pins the angle. Setting Angle.Undefined makes the getter follow the
        /// trolley again.
        /// </summary>
        public Angle Inclination
        {
            get { return this._pupCenter.Inclination; }
            set { this._pupCenter.Inclination = value; }
        }

        public Angle Gradient
        {
            get { return this._pupCenter.Gradient; }
            set { this._pupCenter.Gradient = value; }
        }

        public double PolyA
        {
            get { return this._pupCenter.PolyA; }
        }

        public double PolyB
        {
            get { return this._pupCenter.PolyB; }
        }

        public double PolyC
        {
            get { return this._pupCenter.PolyC; }
        }

        private class TribrachPickUpPoint : PickUpPoint
        {
            /// <summary>
            /// Undefined here means no pinned value, so the getters fall back to reading the
            /// trolley.
            /// </summary>
            private Angle _inclination = Angle.Undefined;
            private Angle _gradient = Angle.Undefined;

            internal TribrachPickUpPoint(IPickUper pickUper, double ihu, double iho, double PolyA, double PolyB, double PolyC)
                : base(pickUper)
            {
                // ihu becomes DhLower and iho becomes DhUpper.
                this.DhLower = ihu;
                this.DhUpper = iho;
                this.PolyA = PolyA;
                this.PolyB = PolyB;
                this.PolyC = PolyC;

                this._inclination = Angle.Undefined;
                this._gradient = Angle.Undefined;
            }

            /// <summary>
            /// Gets the inclination angle from the trolley.
            /// </summary>
            /// <returns>The inclination angle if trolley is available otherwise Angle.Undefined</returns>
            private Angle GetInclinationFromTrolley()
            {
                // When no trolley is found the angle stays undefined, and both transform methods
                // then throw ArgumentException.
                var t = this.PickUper.FindDevicesByType<ITrolley>().FirstOrDefault();
                if (t == null) return Angle.Undefined;
                return t.InclinationValue;
            }

            /// <summary>
            /// Gets the gradient angle from the trolley.
            /// </summary>
            /// <returns>The gradient angle if trolley is available otherwise Angle.Undefined</returns>
            private Angle GetGradientFromTrolley()
            {
                var t = this.PickUper.FindDevicesByType<ITrolley>().FirstOrDefault();
                if (t == null) return Angle.Undefined;
                return t.GradientValue;
            }

            /// <summary>
            /// The vertical distance from the wheel pick up point (horizontal contact point) to the pick up point of the transponder (centre point).
            /// </summary>
            public double DhLower { get; }
            /// <summary>
            /// The vertical distance from the transponder (pick up point - centre point) to the upper prism point.
            /// </summary>
            public double DhUpper { get; }

            /// <summary>
            /// The inclination to the pick up point. Orientation of the tribrach.
            /// </summary>
            public Angle Inclination
            {
                get 
                {
                    if (this._inclination.IsUndefined)
                        return this.GetInclinationFromTrolley();
                    return this._inclination;
                }
                set
                {
                    this._inclination = value;
                }
            }

            /// <summary>
            /// The gradient to the pick up point. Orientation of the tribrach.
            /// </summary>
            public Angle Gradient
            {
                get
                {
                    if (this._gradient.IsUndefined)
                        return this.GetGradientFromTrolley();
                    return this._gradient;
                }
                set
                {
                    this._gradient = value;
                }
            }

            private Angle CalculateDistortion(Angle rollPitch)
            {
                // Evaluates a cubic polynomial in gon with no constant term, so zero inclination
                // gives zero distortion. Example: with PolyC 0.4756 and the other two coefficients
                // zero, 2 gon of inclination gives a distortion of 0.9512 gon.
                return Angle.FromGon(Math.Pow(rollPitch.Gon, 3) * PolyA + Math.Pow(rollPitch.Gon, 2) * PolyB + Math.Pow(rollPitch.Gon, 1) * PolyC);
            }

            /// <summary>
            /// The product chains a lift by DhLower along Z, the tilt Rotate(Y, inclination) ×
            /// Rotate(X, -gradient), a lift by DhUpper, and a twist of minus the distortion about
            /// Z. The leading identity factor does not change the result.
            /// </summary>
            public override AffineTransform3D CreateTransformationMatrixToPickUpPoint()
            {
                // Check if inclination and gradient available, further processing are not allowed.
                if (this.Inclination.IsUndefined)
                    throw new ArgumentException("Inclination");
                if (this.Gradient.IsUndefined)
                    throw new ArgumentException("Gradient");

                // The distortion depends only on the inclination, never on the gradient.
                Angle distortion = CalculateDistortion(this.Inclination);

                AffineTransform3D tfm =
                    new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, 0)) *
                        new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, DhLower)) *
                        new AffineTransform3D(
                            Matrix3D.Rotate(Vector3D.YAxis, this.Inclination.Rad) * Matrix3D.Rotate(Vector3D.XAxis, -this.Gradient.Rad),
                            new Vector3D(0, 0, 0)) *
                        new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, DhUpper)) *
                        new AffineTransform3D(Matrix3D.Rotate(Vector3D.ZAxis, -distortion.Rad), new Vector3D(0, 0, 0));

                return tfm;
            }

            public override AffineTransform3D CreateTransformationMatrixFromPickUpPoint()
            {
                // Check if inclination and gradient available, further processing are not allowed.
                if (this.Inclination.IsUndefined)
                    throw new ArgumentException("Inclination");
                if (this.Gradient.IsUndefined)
                    throw new ArgumentException("Gradient");

                Angle distortion = CalculateDistortion(this.Inclination);

                // Inverts the To transform: it uses the same factors with negated angles and
                // heights in reversed order, so it undoes CreateTransformationMatrixToPickUpPoint.
                AffineTransform3D tfm =
                    new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, 0)) *
                    new AffineTransform3D(Matrix3D.Rotate(Vector3D.ZAxis, distortion.Rad), new Vector3D(0, 0, 0)) *
                    new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, -DhUpper)) *
                    new AffineTransform3D(
                        Matrix3D.Rotate(Vector3D.XAxis, this.Gradient.Rad) * Matrix3D.Rotate(Vector3D.YAxis, -this.Inclination.Rad),
                        new Vector3D(0, 0, 0)) *
                    new AffineTransform3D(Matrix3D.Identity, new Vector3D(0, 0, -DhLower));

                return tfm;
            }

            /// <summary>
            /// The coefficients are internal; the outer class exposes them read-only through PolyA,
            /// PolyB and PolyC.
            /// </summary>
            internal double PolyA { get; }

            internal double PolyB { get; }

            internal double PolyC { get; }
        }
    }
}
