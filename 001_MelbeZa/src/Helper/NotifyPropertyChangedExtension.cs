using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelbeZa.Helper
{
    public static class NotifyPropertyChangedExtension
    {
        /// <summary>
        /// Does nothing when the values are equal by the default comparer. The compiler fills
        /// propertyName with the calling property. A null raise still updates the field.
        /// </summary>
        public static void MutateVerbose<TField>(this INotifyPropertyChanged instance,
                                         ref TField field, TField newValue,
                                         Action<PropertyChangedEventArgs> raise,
                                         [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TField>.Default.Equals(field, newValue)) return;
            field = newValue;
            raise?.Invoke(new PropertyChangedEventArgs(propertyName));
        }
    }
}
