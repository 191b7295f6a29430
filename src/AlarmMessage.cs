/*
 * Holds one alarm's text, when it appeared and when it was eliminated.
 */
using System;

namespace ralletia
{
    public class AlarmMessage
    {
        public string Message { get; set; }
        public DateTime Appeared { get; set; }
        public DateTime Eliminated { get; set; }
        public bool IsEliminated { get; set; }
    }
}
