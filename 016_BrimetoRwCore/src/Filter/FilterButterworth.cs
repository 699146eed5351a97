/*
 * Second-order recursive filter. The constructor turns cutoff frequency, sample rate and resonance
 * into five coefficients. Each Update call applies them to the new sample plus the two previous
 * inputs and outputs, and Value repeats the latest result.
 */
using System;

using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Filter
{
	/// <summary>
	/// Implementation of a Butterworth filter. 
	/// </summary>
	public class FilterButterworth
	{
		public FilterButterworth(double frequency, int sampleRate, PassType passType, double resonance)
		{
			double a;

			switch (passType)
			{
				case PassType.Lowpass:
					// Example: frequency 10, sampleRate 100 and resonance √2 give a ≈ 3.078 and
					// _a1 ≈ 0.0675; a resonance of √2 gives the flat Butterworth response.
					a = 1.0 / Math.Tan(Math.PI * frequency / sampleRate);
					_a1 = 1.0 / (1.0 + resonance * a + a * a);
					_a2 = 2 * _a1;
					_a3 = _a1;
					_b1 = 2.0 * (1.0 - a * a) * _a1;
					_b2 = (1.0 - resonance * a + a * a) * _a1;
					break;
				case PassType.Highpass:
					a = (float)(Math.Tan(Math.PI * frequency / sampleRate));
					_a1 = 1.0 / (1.0 + resonance * a + a * a);
					_a2 = -2.0 * _a1;
					_a3 = _a1;
					_b1 = 2.0 * (a * a - 1.0) * _a1;
					_b2 = (1.0 - resonance * a + a * a) * _a1;
					break;
			}

		}
		public enum PassType : int
		{
			Highpass = 0,
			Lowpass = 1,
		}

		public double Update(double newInput)
		{
			// Difference equation y = a1·x + a2·x[−1] + a3·x[−2] − b1·y[−1] − b2·y[−2]; the
			// histories start at zero.
			var newOutput = _a1 * newInput + _a2 * _inputHistory[0] + _a3 * _inputHistory[1] - _b1 * _outputHistory[0] - _b2 * _outputHistory[1];

			_inputHistory[1] = _inputHistory[0];
			_inputHistory[0] = newInput;

			_outputHistory[2] = _outputHistory[1];
			_outputHistory[1] = _outputHistory[0];
			_outputHistory[0] = newOutput;

			return newOutput;
		}

		public double Value => _outputHistory[0];

		private readonly double _a1, _a2, _a3, _b1, _b2;
		private readonly double[] _inputHistory = new double[2];
		private readonly double[] _outputHistory = new double[3];
	}
}
