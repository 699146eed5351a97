/*
 * Holds the state of a linear Kalman filter and runs its two steps on that shared state. Propagate
 * forms the prior: it advances CurrentEstimate with Propagation plus ParameterTransform times
 * ProcessParameters, and grows CovarianceMatrix by ProcessNoise mapped through ParameterTransform,
 * so that noise is given in parameter space. Estimate then folds in one measurement: it inverts
 * the residual covariance H P Hᵀ + R to form the gain, moves the estimate by gain times the
 * residual, and shrinks the covariance by (I − gain H). Both steps overwrite CurrentEstimate and
 * CovarianceMatrix, so each call builds on the last. Update is an empty hook.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Filter
{
    /// <summary>
    /// Provides data filtering using the Kalman theorem.
    /// </summary>
    public abstract class KalmanFilter
    {
        /// <summary>
        /// Gets the process noise covariance matrix (Q).
        /// </summary>
        /// <value>
        /// The process noise covariance matrix (Q).
        /// </value>
        public Matrix ProcessNoise { get; protected set; }

        /// <summary>
        /// Gets the propagation matrix.
        /// </summary>
        /// <value>
        /// The propagation matrix.
        /// </value>
        public Matrix Propagation { get; protected set; }

        /// <summary>
        /// Gets the process parameter transormation matrix (B).
        /// </summary>
        /// <value>
        /// The process parameter transormation matrix (B).
        /// </value>
        public Matrix ParameterTransform { get; protected set; }

        /// <summary>
        /// Gets the measurement matrix (H).
        /// </summary>
        /// <value>
        /// The measurement matrix (H).
        /// </value>
        public Matrix MeasurementTransform { get; protected set; }

        /// <summary>
        /// Gets the process parameter (U).
        /// </summary>
        /// <value>
        /// The process parameter (U).
        /// </value>
        public Vector ProcessParameters { get; protected set; }

        /// <summary>
        /// Gets the current estimate.
        /// </summary>
        /// <value>
        /// The current estimate.
        /// </value>
        public Vector CurrentEstimate { get; protected set; }

        /// <summary>
        /// Gets the covariance matrix.
        /// </summary>
        /// <value>
        /// The covariance matrix.
        /// </value>
        public Matrix CovarianceMatrix { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="KalmanFilter" /> class.
        /// </summary>
        /// <param name="propagation">The propagation matrix.</param>
        /// <param name="parameterTransform">The parameter transform matrix.</param>
        /// <param name="measurementTransform">The measurement transform matrix.</param>
        /// <param name="processParameters">The process parameters.</param>
        /// <param name="startEstimate">The start estimation vector.</param>
        /// <param name="startCovariances">The start covariance matrix.</param>
        /// <param name="processNoise">The process noise covariance matrix.</param>
        protected KalmanFilter(Matrix propagation, Matrix parameterTransform, Matrix measurementTransform, Vector processParameters, Vector startEstimate, Matrix startCovariances, Matrix processNoise)
        {
            // Values are stored as given, with no size or null checks. Take a state of length n, a
            // measurement of length m and parameters of length k. Propagation and startCovariances
            // must then be n×n, MeasurementTransform m×n, ParameterTransform n×k and processNoise
            // k×k, and each measurementNoise later passed to Estimate must be m×m. Otherwise the
            // products in Propagate and Estimate cannot be formed, and Estimate also needs the m×m
            // residual covariance to be invertible.
            Propagation = propagation;
            ParameterTransform = parameterTransform;
            MeasurementTransform = measurementTransform;
            ProcessParameters = processParameters;
            ProcessNoise = processNoise;
            CurrentEstimate = startEstimate;
            CovarianceMatrix = startCovariances;
        }

        /// <summary>
        /// Updates the kalman filter.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// Estimates the specified measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="measurementNoise">The measurement noise.</param>
        public void Estimate(Vector measurement, Matrix measurementNoise)
        {
            // innovation or measurement residual covariance matrix
            Matrix covRes = MeasurementTransform * CovarianceMatrix * MeasurementTransform.Transpose() + measurementNoise;

            // optimal Kalman gain 
            Matrix gain = CovarianceMatrix * MeasurementTransform.Transpose() * covRes.Invert();

            // measurement estimate
            CurrentEstimate = CurrentEstimate + gain * (measurement - MeasurementTransform * CurrentEstimate);

            // covariance estimate
            CovarianceMatrix = (Matrix.Identity(CovarianceMatrix.Lines, CovarianceMatrix.Columns) - gain * MeasurementTransform) * CovarianceMatrix;
        }

        /// <summary>
        /// Propagates the kalman filter.
        /// </summary>
        public void Propagate()
        {
            // priori state estimate (including process noise estimation)
            CurrentEstimate = Propagation * CurrentEstimate + ParameterTransform * ProcessParameters;

            // priori covariance estimate including process noise covariance estimate
            CovarianceMatrix = Propagation * CovarianceMatrix * Propagation.Transpose() + ParameterTransform * ProcessNoise * ParameterTransform.Transpose();
        }
    }
}
