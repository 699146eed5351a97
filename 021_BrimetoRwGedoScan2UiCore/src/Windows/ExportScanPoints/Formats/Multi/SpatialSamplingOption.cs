/*
 * Holds the user's choice of whether to thin points before export and at what spacing; the default
 * spacing is 0.005. GetSdeParameters turns that choice into engine sampling parameters, and the
 * validator rejects a spacing of zero or less only while thinning is enabled.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi;

public sealed class SpatialSamplingOption : ValidatableViewModelBase<SpatialSamplingOption>, IExportScanOption
{
	private bool _applySpatialSampling;

	private double _resolution = 0.005;

	public bool ApplySpatialSampling
	{
		get
		{
			return _applySpatialSampling;
		}
		set
		{
			_applySpatialSampling = value;
			OnPropertyChanged("ApplySpatialSampling");
			// Resolution is notified here as well, because its validation rule depends on this
			// flag.
			OnPropertyChanged("Resolution");
		}
	}

	public double Resolution
	{
		get
		{
			return _resolution;
		}
		set
		{
			_resolution = value;
			OnPropertyChanged("Resolution");
		}
	}

	internal SpatialSamplingParameters GetSdeParameters()
	{
		// Callers must check ApplySpatialSampling first. A call with sampling disabled, or with a
		// resolution that is not positive or is NaN, throws, and the option's text becomes the
		// message.
		if (!ApplySpatialSampling || Resolution <= 0.0 || double.IsNaN(Resolution))
		{
			throw new InvalidOperationException(ToString());
		}
		return new SpatialSamplingParameters
		{
			ResolutionInMeter = _resolution
		};
	}

	public override string ToString()
	{
		if (!ApplySpatialSampling)
		{
			// Produces "False" when sampling is off, otherwise the invariant number, such as
			// "0.005".
			return ApplySpatialSampling.ToString();
		}
		return Resolution.ToString(NumberFormatInfo.InvariantInfo);
	}

	protected override IValidator<SpatialSamplingOption> Validator()
	{
		InlineValidator<SpatialSamplingOption> validator = new InlineValidator<SpatialSamplingOption>();
		// The rule is wrapped in When, so an unused resolution never produces a validation error.
		validator.When((SpatialSamplingOption vm) => vm.ApplySpatialSampling, delegate
		{
			validator.RuleFor<double>((Expression<Func<SpatialSamplingOption, double>>)((SpatialSamplingOption vm) => vm.Resolution)).GreaterThan(0.0);
		});
		return validator;
	}
}
