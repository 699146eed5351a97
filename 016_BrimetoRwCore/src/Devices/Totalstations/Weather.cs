/*
 * Holds the atmosphere settings that ApplyWeatherCorrection uses: an enable flag, temperature,
 * pressure, curvature and refraction options, and a distance scale. The defaults (20, 1013.25, no
 * correction, scale 1.0) apply only through Undefined. Undefined returns a new disabled instance
 * on every access. The four-argument constructor sets DistanceScale to 1.0.
 */
namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public class Weather
  {
    public bool IsEnabled { get; }

    /// <summary>
    /// IsEnabled stays false here, so applying this weather leaves points unchanged.
    /// </summary>
    public static Weather Undefined => new Weather();

    public double Temperature { get; } = 20.0;

    public double Pressure { get; } = 1013.25;

    public AtmosphericCorrection AtmosphericCorrection { get; } = AtmosphericCorrection.None;

    public double DistanceScale { get; } = 1.0;

    private Weather()
    {
    }

    public Weather(
      bool IsEnabled,
      double Temperature,
      double Pressure,
      AtmosphericCorrection AtmosphericCorrection)
      : this(IsEnabled, Temperature, Pressure, AtmosphericCorrection, 1.0)
    {
    }

    public Weather(
      bool IsEnabled,
      double Temperature,
      double Pressure,
      AtmosphericCorrection AtmosphericCorrection,
      double DistanceScale)
    {
      this.IsEnabled = IsEnabled;
      this.Temperature = Temperature;
      this.Pressure = Pressure;
      this.AtmosphericCorrection = AtmosphericCorrection;
      this.DistanceScale = DistanceScale;
    }
  }
}
