/*
 * Validates a reference gauge and cant base pair, and describes a failed check as an
 * argument-range exception. IsInvalid tests in a fixed order and reports the first rule broken.
 * The constructor turns that reason into the parameter name and an invariant-culture message
 * showing both values to three decimals.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Exceptions
{
  /// <summary>
  ///   Custom values exception that is thrown if Reference Gauge or CantBase
  ///   do not fulfill required conditions.
  /// </summary>
  [Serializable]
  public sealed class InvalidRefGaugeAndCantBaseException : ArgumentOutOfRangeException
  {
    public enum Reason
    {
      ReferenceGaugeOutOfRange,
      CantBaseOutOfRange,
      ValuesDoNotMatch
    }

    private const double RefGaugeLowerBound = 0.1;      // [m]
    private const double RefGaugeUpperBound = 100.0;    // [m]

    private const double CantBaseLowerBound = 0.1;      // [m]
    private const double CantBaseUpperBound = 100.0;    // [m]

    private const double Tolerance = 0.15;              // [m]

    /// <summary>
    /// Both values must lie in [0.1, 100) metres, with NaN caught explicitly because comparisons
    /// with NaN are false. Then cantBase must exceed referenceGauge by more than zero and by at
    /// most 0.15. A gauge of 1.0 with a cant base of 1.1 passes, while 1.0 with 1.0 or with 1.2
    /// fails as ValuesDoNotMatch.
    /// </summary>
    public static bool IsInvalid(double referenceGauge, double cantBase, out Reason reason)
    {
      if (double.IsNaN(referenceGauge) || (referenceGauge < RefGaugeLowerBound) || (referenceGauge >= RefGaugeUpperBound))
      {
        reason = Reason.ReferenceGaugeOutOfRange;

        return true;
      }

      if (double.IsNaN(cantBase) || (cantBase < CantBaseLowerBound) || (cantBase >= CantBaseUpperBound))
      {
        reason = Reason.CantBaseOutOfRange;

        return true;
      }

      if ((cantBase <= referenceGauge) || (cantBase > referenceGauge + Tolerance))
      {
        reason = Reason.ValuesDoNotMatch;

        return true;
      }

      // (Reason)(-1) is not a defined member, so callers must rely on the return value, not the
      // reason, when the pair is valid.
      reason = (Reason)(-1);

      return false;
    }

    public InvalidRefGaugeAndCantBaseException(double referenceGauge, double cantBase, Reason reason)
      : base(GetParamName(reason), CreateMessage(referenceGauge, cantBase, reason))
    {
      ReferenceGauge = referenceGauge;
      CantBase       = cantBase;
      Cause          = reason;
    }

    public Reason Cause { get; private set; }

    public double ReferenceGauge { get; private set; }

    public double CantBase { get; private set; }


    private static string GetParamName(Reason reason)
    {
      switch (reason)
      {
        case Reason.ReferenceGaugeOutOfRange:
          return "referenceGauge";

        case Reason.CantBaseOutOfRange:
          return "cantBase";

        // ValuesDoNotMatch falls here, so a mismatch is reported against cantBase.
        default:
          return "cantBase";
      }
    }

    private static string CreateMessage(double referenceGauge, double cantBase, Reason reason)
    {
      return string.Format(NumberFormatInfo.InvariantInfo, "{0}: reference gauge {1:F3} [m], cant base {2:F3} [m]",
                           reason, referenceGauge, cantBase);
    }
  }
}
