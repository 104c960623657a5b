/*
 * Pairs a DateTime with a text string and has no serialization attributes.
 */
using System;

namespace MelbeZa.Model
{
    public class TimeTextDTO
    {
        public DateTime Time { get; set; }
        public string Text { get; set; }
    }
}
