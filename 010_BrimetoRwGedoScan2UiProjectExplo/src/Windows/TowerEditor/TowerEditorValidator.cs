/*
 * Declares range rules for the editable tower values. Lengths use inclusive bounds, and angles are
 * in radians, kept strictly inside plus or minus 2π.
 */
using System;
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor
{
    public class TowerEditorValidator : AbstractValidator<TowerEditorViewModel>
    {
        public TowerEditorValidator()
        {
            this.RuleFor(vm => vm.TowerHeight)
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(10.0);
            // The forward offset may be negative, from -1 to 1 inclusive.
            this.RuleFor(vm => vm.OffsetForward)
                .GreaterThanOrEqualTo(-1)
                .LessThanOrEqualTo(1);
            this.RuleFor(vm => vm.TowerJointLength)
                .GreaterThanOrEqualTo(0.0)
                .LessThanOrEqualTo(1.0);
            // The bounds are strict, so exactly 2π or -2π is rejected while 0 and π pass.
            this.RuleFor(vm => vm.TowerJointAngle)
                .GreaterThan(-2 * Math.PI)
                .LessThan(2.0 * Math.PI);
            this.RuleFor(vm => vm.TowerHorizontalAngle)
                .GreaterThan(-2 * Math.PI)
                .LessThan(2.0 * Math.PI);
        }
    }
}
