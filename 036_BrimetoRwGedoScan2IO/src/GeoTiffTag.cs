/*
 * Holds one name/value pair for a georeferenced GeoTIFF image and raises PropertyChanged whenever
 * either value actually changes, so bound views can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.GedoScan2.IO
{
    /// <summary>
    /// Tagdaten zu einem Georefernzierten GeoTiff
    /// </summary>
    public class GeoTiffTag : INotifyPropertyChanged
    {
        private string _tagValue;
        private string _tagName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name des Tags für GeoTiff, siehe https://www.awaresystems.be/imaging/tiff/tifftags/geotifftags.html
        /// </summary>
        public string TagName
        {
            get => _tagName;
            set
            {
                // Assigning an equal string again is a no-op and raises no event.
                if (value == _tagName)
                    return;
                _tagName = value;
                // CallerMemberName supplies the property name that listeners receive.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Inhalt des Tags (areal, georeferenziert)
        /// </summary>
        public string TagValue
        {
            get => _tagValue;
            set
            {
                if (value == _tagValue)
                    return;
                _tagValue = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when no handler is subscribed, and any
            // subscribed handlers run synchronously on the thread that set the value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the type's default equality comparer. An equal value returns false and
            // raises nothing; otherwise the value is stored, listeners are notified under the
            // caller's property name, and the method returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
