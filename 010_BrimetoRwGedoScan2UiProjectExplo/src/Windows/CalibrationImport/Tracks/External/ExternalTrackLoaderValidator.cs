/*
 * Validation rules for the CSV import settings, run by the dialog before it accepts. The file must
 * exist and yield track coordinates, gauge and cant base must lie in range and in order, prism
 * height must stay within bounds, and at least one measurement needs coordinates.
 */
using System.IO;
using System.Linq;
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;

public class ExternalTrackLoaderValidator : AbstractValidator<ExternalTrackLoaderViewModel>
{
	public ExternalTrackLoaderValidator()
	{
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.CsvFileName).Must(File.Exists);
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.CsvFileName).Must((ExternalTrackLoaderViewModel vm, string _) => vm.TrackCoordinates.Any()).WithMessage("No matching code '20' points");
		// The custom message attaches only to the last comparison, and the range checks keep their
		// default messages. For example, gauge 1.435 with cant base 1.5 passes both rules.
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.ReferenceGauge).GreaterThan(0.0).LessThan(10.0).LessThan((ExternalTrackLoaderViewModel vm) => vm.CantBase)
			.WithMessage("Reference gauge must be less than base cant.");
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.CantBase).GreaterThan(0.0).LessThan(10.0).GreaterThan((ExternalTrackLoaderViewModel vm) => vm.ReferenceGauge)
			.WithMessage("Base cant must be greater than reference gauge.");
		// The lower bound 0.1 is exclusive and the upper bound 0.5 is inclusive.
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.TrolleyPrismTargetHeight).GreaterThan(0.1).LessThanOrEqualTo(0.5);
		RuleFor((ExternalTrackLoaderViewModel vm) => vm.Measurements).Must((MeasurementSyncPointsViewModel[] measurements) => measurements.Any((MeasurementSyncPointsViewModel a) => a.HasCoordinates));
	}
}
