namespace ZalnodorCATControl
{
    /// <summary>
    /// What the radio was last set to through the rigctl server.
    /// </summary>
    public class RadioStatus
    {
        /// <summary>
        /// The current VFO, VFOA or VFOB.
        /// </summary>
        public string CurrVFO { get; set; } = "VFOA";

        /// <summary>
        /// The frequency of VFO A in Hz, 11 digits.
        /// </summary>
        public string VFOAFrequency { get; set; } = "00000000000";

        /// <summary>
        /// The frequency of VFO B in Hz, 11 digits.
        /// </summary>
        public string VFOBFrequency { get; set; } = "00000000000";

        public string VFOAMode { get; set; }

        public string VFOBMode { get; set; }

        /// <summary>
        /// The VFO that transmits in split.
        /// </summary>
        public string TXvfo { get; set; }

        public bool SplitEnabled { get; set; }

        public bool LockMode { get; set; }
    }
}
