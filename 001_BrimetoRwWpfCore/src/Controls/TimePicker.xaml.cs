/*
 * Edits a DateTime through a two-way TimeString in 24-hour "HH:mm" form, buttons that step one
 * hour, and a popup list of the 24 whole hours of Time's day. Time and TimeString update each
 * other in their change callbacks, and _settingTime and _settingTimeString keep a write from one
 * side from being parsed or reverted again. Valid text replaces the time of day and keeps Time's
 * date, while invalid text is overwritten with Time's current string. Times is rebuilt only when
 * Time moves to another date, and any change to Time closes the popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl
    {
		/// <summary>
		/// Captured once when the type is first used, so every instance defaults to that same
		/// moment rather than to its own creation time.
		/// </summary>
		private static readonly DateTime DefaultTime = DateTime.Now;
		private static readonly string DefaultTimeString = GetStringFromDateTime(DefaultTime);

		#region Dependency properties

		#region Time

		public static readonly DependencyProperty TimeProperty =
			DependencyProperty.Register("Time", typeof(DateTime), typeof(TimePicker),
				new FrameworkPropertyMetadata(DefaultTime, TimeChangedCallback)
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

		public DateTime Time
		{
			get => (DateTime) GetValue(TimeProperty);
			set => SetValue(TimeProperty, value);
		}

		#endregion

		#region TimeString

		public static readonly DependencyProperty TimeStringProperty =
		    DependencyProperty.Register("TimeString", typeof(string), typeof(TimePicker),
				new FrameworkPropertyMetadata(DefaultTimeString, TimeStringChangedCallback)
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

		public string TimeString
		{
			get => (string)GetValue(TimeStringProperty);
			set => SetValue(TimeStringProperty, value);
		}

		#endregion

		#endregion

		private static void TimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TimePicker instance)
		    {
			    instance.OnTimeChanged(e.OldValue, e.NewValue);
		    }
	    }

	    /// <summary>
	    /// True while OnTimeChanged writes TimeString, so the resulting string change is not parsed
	    /// back into Time.
	    /// </summary>
	    private bool _settingTime;
	    private void OnTimeChanged(object eOldTime, object eNewTime)
	    {
		    if (eNewTime is DateTime newDateTime)
		    {
			    _settingTime = true;
				TimeString = GetStringFromDateTime(newDateTime);
			    _settingTime = false;

				if (eOldTime is DateTime oldDateTime)
			    {
				    // Stepping across midnight, for example 23:00 plus one hour, lands here and
				    // rebuilds the list for the new day.
				    if (oldDateTime.Date != newDateTime.Date)
				    {
						// Clear times and reload with the new day
						Times.Clear();

					    for (int hour = 0; hour < 24; hour++)
					    {
						    Times.Add(new DateTime(newDateTime.Year, newDateTime.Month, newDateTime.Day, hour, 0, 0));
					    }
				    }
			    }
		    }

		    Popup.IsOpen = false;
	    }

	    private static void TimeStringChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TimePicker instance)
		    {
			    instance.OnTimeStringChanged(e.OldValue, e.NewValue);
		    }
	    }

	    private bool _settingTimeString;
	    private void OnTimeStringChanged(object eOldTime, object eNewTime)
	    {
		    // Parse the string to validate it
		    if (eNewTime is string timeString)
		    {
			    // When the text parses, Time is set, and its callback rewrites TimeString in
			    // canonical form, so "7" becomes "07:00".
			    if (!_settingTime && !_settingTimeString && TryParseTimeText(timeString, out DateTime newDateTime))
			    {
				    Time = newDateTime;
				    return;
			    }

				// The string is not valid, force the string to be the last one
			    if (!_settingTimeString)
			    {
					// The revert runs under _settingTimeString, so the rewritten string is not
					// treated as new input.
					_settingTimeString = true;
					TimeString = GetStringFromDateTime(Time);
					_settingTimeString = false;
			    }
			}
		}

	    public ObservableCollection<DateTime> Times { get; }

	    public TimePicker()
	    {
		    // Built from Time's default value, because this runs before InitializeComponent and
		    // before Time is assigned.
		    Times = new ObservableCollection<DateTime>();
		    for (int hour = 0; hour < 24; hour++)
		    {
			    Times.Add(new DateTime(Time.Year, Time.Month, Time.Day, hour, 0, 0));
		    }

		    _settingTime = false;
		    InitializeComponent();
			Time = DefaultTime;
		}

	    private void ButtonUp_OnClick(object sender, RoutedEventArgs e)
	    {
		    Time += new TimeSpan(1, 0, 0);
	    }

	    private void ButtonDown_OnClick(object sender, RoutedEventArgs e)
	    {
		    Time -= new TimeSpan(1, 0, 0);
	    }

	    /// <summary>
	    /// Examples: "9:30" gives 09:30, while "9" and "9:75" give 09:00 because absent or bad
	    /// minutes become 0. "24", "x" and "9:30:10" are handled differently: the first two fail,
	    /// and the last gives 09:00 since it has three parts. The date always comes from Time, and
	    /// seconds are 0.
	    /// </summary>
	    private bool TryParseTimeText(string text, out DateTime time)
	    {
		    var split = text.Split(':');
		    time = Time;

			// Parse hour
		    if (!int.TryParse(split[0], out int hour))
		    {
			    return false;
		    }
			else if (hour >= 24 || hour < 0)
		    {
			    return false;
		    }

			// Parse minutes (optional)
		    if (split.Length != 2 || !int.TryParse(split[1], out int minutes) || minutes >= 60 || minutes < 0)
		    {
			    minutes = 0;
		    }

			time = new DateTime(Time.Year, Time.Month, Time.Day, hour, minutes, 0);
		    return true;
	    }

		private static string GetStringFromDateTime(DateTime time)
	    {
		    // Example: 9:05:40 becomes "09:05"; seconds are dropped.
		    return $"{time.Hour:00}:{time.Minute:00}";
	    }

	    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
	    {
		    Popup.IsOpen = true;
	    }

	    private void Popup_OnOpened(object sender, EventArgs e)
	    {
		    // At 23:00 no entry matches hour 24, so FirstOrDefault yields default(DateTime).
		    ListBox.ScrollIntoView(Times.FirstOrDefault(t => t.Hour == Time.Hour + 1)); // Scroll to the next hour so that the previous hours are shown as well
	    }
    }
}
