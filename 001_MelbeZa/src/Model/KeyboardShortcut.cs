/*
 * Pairs a key string with an action string.
 */
using System;

namespace MelbeZa.Model
{
    public class KeyboardShortcut
    {
        public String Key { get; set; }
        public String Action { get; set; }
    }
}
