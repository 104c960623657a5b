/*
 * Centres text in a fixed column width: the private helper returns only the left space count,
 * while the static method returns the text padded on both sides.
 */
using System;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        private int leftCentre(string s, int numberCols)
        {
            if (s.Length >= numberCols) return 0;
            return (numberCols - s.Length) / 2;
        }

        public static String CreateCenteredString(string l, int MaxCharPerLine)
        {
            // Integer division drops an odd remainder, so width 10 and 3 characters give 3 spaces
            // on each side and a 9-character result; text wider than the width is returned
            // unpadded.
            int leftSpaces = (MaxCharPerLine - l.Length) / 2;
            if (leftSpaces < 0) leftSpaces = 0;
            string leftPadding = "".PadLeft(leftSpaces);
            string rightPadding = "".PadRight(leftSpaces);
            return string.Format("{0}{1}{2}", leftPadding, l, rightPadding);
        }
    }
}
