/*
 * Validates the proposed merged track name. It must pass FileUtils.IsValidFilename, and it must
 * not equal the base name of any *.track file in the current project's tracks directory, ignoring
 * case under the current culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Project;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;

public class TrackMergeVerificationValidator : AbstractValidator<TrackMergeVerificationViewModel>
{
    public TrackMergeVerificationValidator()
    {
        RuleFor(vm => vm.TrackName)
            .Must(FileUtils.IsValidFilename)
            .WithMessage(FileUtils.InvalidCharsUserMessage);

        // The existing names are read once, when the validator is built, so files added later are
        // not seen by this instance; with no current project only the filename rule applies.
        foreach (var invalidTrackName in GetInvalidNames())
        {
            RuleFor(vm => vm.TrackName)
                .NotEqual(invalidTrackName, StringComparer.CurrentCultureIgnoreCase);
        }
    }

    private static IEnumerable<string> GetInvalidNames()
    {
        var project = GedoScan2Project.Current;
        if (project == null)
        {
            return Enumerable.Empty<string>();
        }

        var dir = new DirectoryInfo(project.TracksDirectory);
        var pattern = "*.track";
        return dir.EnumerateFiles(pattern).Select(s => Path.GetFileNameWithoutExtension(s.Name));
    }
}
