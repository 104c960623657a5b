/*
 * Holds a text value and whether it is selected.
 */
using System;

namespace MelbeZa.Model
{
    public class TextSelectDTO
    {
        public String Text { get; set; }
        public bool IsSelected { get; set; }

    }

}
