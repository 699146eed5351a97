/*
 * Validates what users type into text boxes and reads a capture timestamp from a scan base name.
 * Each check parses the sender's text into the ref value and rounds it to dec places. It then
 * rejects zero or negative values only when asked. On any failure it refocuses the box, selects
 * its text, shows an error through the parent and returns false.
 */
using Veldemex.Units;
using System;
using System.Windows.Forms;

namespace ValraVan
{
	public partial class AnalysisDataPanel : UserControl
	{
		public bool CheckBigDistance(object sender, ref double val, int dec, bool noZero, bool noNeg)
		{
			TextBox textBox = (TextBox)sender;
			try
			{
				// The text is read in the big-distance unit and converted, so val ends up metric
				// before rounding.
				val = this.UnitManager.BigDistanceUnit.GetMetricValue(textBox.Text);
				val = Format.ToDouble(Format.decPlaces(val, dec));
				// NaN is thrown into the catch so it gets the same invalid-input message as a
				// parse failure.
				if (double.IsNaN(val))
				{
					throw new Exception();
				}
			}
			catch (Exception)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtUnvalidSign);
				return false;
			}
			if (noZero && val == 0)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtValueCannotBe0);
				return false;
			}
			if (noNeg && val < 0)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtValueCannotBeNegative);
				return false;
			}
			return true;
		}

		public bool CheckAngle(object sender, ref double val, int dec, bool noZero, bool noNeg)
		{
			TextBox textBox = (TextBox)sender;
			try
			{
				val = Format.ToDouble(Format.decPlaces(Format.ToDouble(textBox.Text), dec));
			}
			catch (Exception)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtUnvalidSign);
				return false;
			}
			if (noZero && val == 0)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtValueCannotBe0);
				return false;
			}
			if (noNeg && val < 0)
			{
				textBox.Focus();
				textBox.SelectAll();
				this.Parent.MessageBoxError(this.txtValueCannotBeNegative);
				return false;
			}
			return true;
		}

		public static DateTime DateFromScanBaseName(string sbname)
		{
			DateTime date;
			// The stamp starts 23 characters from the end, so names of 23 characters or fewer give
			// a DateTime of zero ticks.
			if (sbname.Length <= 23)
			{
				return new DateTime(0L);
			}
			try
			{
				int length = sbname.Length;
				// Takes 14 digits read as yyyyMMddHHmmss. For a 30-character name that is indices
				// 7 to 20.
				string text = sbname.Substring(length - 23, 14);
				date = new DateTime(
					Convert.ToInt32(text.Substring(0, 4)),
					Convert.ToInt32(text.Substring(4, 2)),
					Convert.ToInt32(text.Substring(6, 2)),
					Convert.ToInt32(text.Substring(8, 2)),
					Convert.ToInt32(text.Substring(10, 2)),
					Convert.ToInt32(text.Substring(12, 2)));
			}
			catch (Exception)
			{
				// Non-numeric digits or an impossible date, such as month 13, also fall back to
				// zero ticks.
				date = new DateTime(0L);
			}
			return date;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Only sets the flag; the click does nothing else.
			this.cancelLoad = true;
		}

		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit Dispose, not from a finalizer.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
