/*
 * Keeps a registry of objects that react to culture, unit-system or station-format changes, and
 * calls each active one when a change is announced. Registration goes to one shared
 * WeakReferenceManager, and each update enumerates its ActiveReferences filtered to the matching
 * interface.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Brimeto.Rw.Wpf.Core.Localization
{
    public static class WeakLocalizationReferences
    {
        /// <summary>
        /// This single manager holds the registrations for all three interfaces.
        /// </summary>
        private static readonly WeakReferenceManager ReferenceManager = new WeakReferenceManager(10000);

        #region register methods

        /// <summary>
        /// An object implementing several interfaces is notified of every matching change whichever
        /// overload registered it, because updates filter by type.
        /// </summary>
        public static void Register(ICultureAware aware) => ReferenceManager.Register(aware);
        public static void Register(IUnitSystemAware aware) => ReferenceManager.Register(aware);
        public static void Register(IGlobalStationFormatAware aware) => ReferenceManager.Register(aware);
        #endregion

        #region update methods
        
        /// <summary>
        /// Called by LocalizationProvider.SelectedCulture after the new culture is applied.
        /// </summary>
        public static void UpdateCulture(CultureInfo culture)
        {
            foreach (var localizedReference in CultureAwares)
                localizedReference.OnCultureChanged(culture);
        }

        /// <summary>
        /// Called by the UnitsManager.DistanceUnitSystem setter after the choice is stored in
        /// settings.
        /// </summary>
        public static void UpdateUnitSystem(DistanceUnitSystem newSystem)
        {
            foreach (var localizedObject in UnitSystemAwares)
                localizedObject.OnUnitSystemChanged(newSystem);
        }

        /// <summary>
        /// Filters ActiveReferences inline because this interface has no getter like the two below.
        /// </summary>
        public static void UpdateGlobalStationFormat(GlobalStationFormat newFormat)
        {
            foreach (var localizedObject in ReferenceManager.ActiveReferences.OfType<IGlobalStationFormatAware>())
                localizedObject.OnGlobalStationFormatChanged(newFormat);
        }
        #endregion

        #region convenience getters for database filter views

        /// <summary>
        /// These are lazy queries, so each enumeration reflects the registrations present at that
        /// moment.
        /// </summary>
        public static IEnumerable<ICultureAware> CultureAwares => ReferenceManager.ActiveReferences.OfType<ICultureAware>();

        public static IEnumerable<IUnitSystemAware> UnitSystemAwares => ReferenceManager.ActiveReferences.OfType<IUnitSystemAware>();
        #endregion
    }
}
