/*
 * Class attribute storing a horizontal and a vertical ResizeMode, defaulting to Manual
 * horizontally and Auto vertically.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    [LogicToolkit.IgnoreGenerator]
    class ResizeAttribute : Attribute
    {
        public readonly LogicToolkit.ResizeMode Horizontal = LogicToolkit.ResizeMode.Manual;
        public readonly LogicToolkit.ResizeMode Vertivcal = LogicToolkit.ResizeMode.Auto;

        /// <summary>
        /// The constructor always overwrites both fields, so the initialisers only mirror the
        /// parameter defaults.
        /// </summary>
        public ResizeAttribute(LogicToolkit.ResizeMode horizontal = LogicToolkit.ResizeMode.Manual, LogicToolkit.ResizeMode vertical = LogicToolkit.ResizeMode.Auto)
        {
            Horizontal = horizontal;
            Vertivcal = vertical;
        }
    }
}
