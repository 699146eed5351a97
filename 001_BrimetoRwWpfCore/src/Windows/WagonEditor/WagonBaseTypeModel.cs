/*
 * One choice of the wagon editor's type list: a wagon base type with its template wagon, which
 * gives the default length, offsets and bogies when the type is selected.
 */
using System;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
    public class WagonBaseTypeModel
    {
        public WagonBaseTypeModel(WagonBaseType type, Wagon wagon)
        {
            Type = type;
            Wagon = wagon ?? throw new ArgumentNullException(nameof(wagon));
        }

        public WagonBaseType Type { get; }

        public Wagon Wagon { get; }

        public WagonEditorBogieType RearBogieType => Type.GetRearBogieType();

        public WagonEditorBogieType FrontBogieType => Type.GetFrontBogieType();

        /// <summary>
        /// Gives the model of the type's template wagon when that wagon may follow previous (null:
        /// first wagon of the train).
        /// </summary>
        public static bool TryGetValidSuccessor(Wagon previous, WagonBaseType type, out WagonBaseTypeModel model)
        {
            var wagon = type.GetDefaultWagon(previous);
            if (wagon.IsValidSuccessorFor(previous) && (previous == null || previous.IsValidPredecessorFor(wagon)))
            {
                model = new WagonBaseTypeModel(type, wagon);
                return true;
            }

            model = null;
            return false;
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
