/*
 * Converts fixed-point integer fields of a sensor message to physical units and back, each with
 * its own size for one raw step, and computes the message's 16-bit checksum. FromRaw multiplies by
 * the step size and ToRaw divides by it and truncates toward zero, so a round trip can lose up to
 * one step. Crc16 covers msg from index from up to, but not including, to, and returns the result
 * with its two bytes swapped.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Brimeto.Rw.Core.IMU {
	/// <summary>
	/// C# implementation of the LCI 100N-specific raw value conversions and checksum.
	/// Implements the needed part of https://www.kvhindustries.com/sites/default/files/LCIMessage.pdf
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class Lci100N {
		public const double HeightBinary = 1e-3;
		/// <summary>
		/// One raw step is 2^-61 rad; shifting an unsigned long keeps the 61-bit shift in range.
		/// </summary>
		public const double Wgs84AngleBinary = 1/(double)(1UL << 61);
		/// <summary>
		/// One raw step is 2^-29 rad, so ±π is about ±1.69e9 steps and fits in an int.
		/// </summary>
		public const double GyroAngleBinary = 1 / (double)(1 << 29);
		public const double GyroIncrementBinary = 1e-9;
		public const double AccelerationBinary = 2e-8;
		public const double IntegralTimeBinary = 5e-7;
		/// <summary>
		/// One raw step is 1/256; e.g. raw 6400 reads as 25.0.
		/// </summary>
		public const float ImuTemperatureBinary = 1 / (float) (1 << 8);
		public const float AlignmentTimeRemainingBinary = 1e-3f;
		public const double EarthRateBinary = GyroIncrementBinary;

		public static class FromRaw {
			public static double Wgs84AngleRad(Int64 raw) {
				return raw * Wgs84AngleBinary;
			}

			/// <summary>
			/// E.g. raw 1500 gives 1.5.
			/// </summary>
			public static double HeightMeter(int raw) {
				return raw * HeightBinary;
			}

			public static double GyroAngleRad(int raw) {
				return raw * GyroAngleBinary;
			}

			public static double GyroIncrementRad(int raw) {
				return raw * GyroIncrementBinary;
			}

			public static double AccelerationMeterPerSecond(int raw) {
				return raw * AccelerationBinary;
			}

			public static float ImuTemperatureCelcius(short raw) {
				return raw * ImuTemperatureBinary;
			}

			public static double IntegralTimeSeconds(short raw) {
				return raw * IntegralTimeBinary;
			}

			public static float AlignmentTimeRemaining(int raw) {
				return raw * AlignmentTimeRemainingBinary;
			}

			public static double EarthRateRadPerSecond(int raw) {
				return raw * EarthRateBinary;
			}
		}

		public static class ToRaw {
			public static Int64 AlignmentWgs84(double rad) {
				return (Int64)(rad / Wgs84AngleBinary);
			}
			
			public static int AlignmentHeight(double heightMeter) {
				return (int)(heightMeter / HeightBinary);
			}

			public static int GyroAngleRad(double rad) {
				// An angle outside [-π, π] is shifted by one full turn; e.g. 4 rad becomes about
				// -2.28 rad before scaling.
				if (rad < -Math.PI) {
					rad += (2 * Math.PI);
				} else if (rad > Math.PI) {
					rad -= (2 * Math.PI);
				}
				return (int)(rad / GyroAngleBinary);
			}

			public static int GyroIncrementRad(double rad) {
				return (int)(rad / GyroIncrementBinary);
			}

			public static int AccelerationMeterPerSecond(double acceleration) {
				return (int)(acceleration / AccelerationBinary);
			}

			public static int AlignmentTimeRemaining(float seconds) {
				return (int)(seconds / AlignmentTimeRemainingBinary);
			}

			public static int EarthRateRadPerSecond(double radPerSeconds) {
				return (int)(radPerSeconds / EarthRateBinary);
			}

		}

		public static UInt16 Crc16(byte[] msg, int from, int to) {
			// Starts from all ones and feeds each byte in least significant bit first; whenever
			// the bit shifted out is 1 the register is XORed with 0x8408.
			ushort crc = 0xffff;
			for (var i = from; i < to; i++) {
				crc ^= msg[i];
				for (var bit = 0; bit < 8; bit++) {
					if ((crc & 0x0001) == 1) {
						crc = (ushort)((crc >> 1) ^ 0x8408);
					} else {
						crc >>= 1;
					}
				}
			}
			// Complements the register, then swaps its bytes: the ushort cast drops the upper byte
			// of crc << 8 and the old high byte moves down, e.g. 0x1234 becomes 0x3412.
			crc = (ushort) ~crc;
			crc = (ushort) ((crc << 8) ^ ((crc >> 8) & 0xff));
			return crc;
		}

	}
}
