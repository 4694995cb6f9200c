/*
 * License kinds, each carrying display text in a Description attribute.
 */
using System;
using System.ComponentModel;

namespace ObmeDor.QLicense
{
    public enum LicenseType
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Single")]
        Single = 1,
        [Description("Volume")]
        Volume = 2,
        /// <summary>
        /// Unlike the other members, this text differs from the member name.
        /// </summary>
        [Description("Demonstration")]
        Demo = 3
    }
}
