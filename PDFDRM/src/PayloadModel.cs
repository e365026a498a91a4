using System.Collections.Generic;

namespace PDFDRM
{
    /// <summary>
    /// What a .pdfe says of its document: who may open, print and save it, and how often.
    /// </summary>
    public class PayloadModel
    {
        public string Identifier { get; set; }
        public string FileNameV2 { get; set; }
        public bool AllowPrinting { get; set; }
        public bool AllowSaveAs { get; set; }
        public bool CloudValidation { get; set; }
        public ExtendedPropModel ExtendedProp { get; set; }
    }

    public class ExtendedPropModel
    {
        public int MaxPrintsAllowed { get; set; }
        public int PrintCount { get; set; }
        public bool IsDeviceLocked { get; set; }
        public bool IsEmailLocked { get; set; }
        public List<string> AllowedEmails { get; set; }
        public int MaxDevices { get; set; }
        /// <summary>
        /// Seconds since 1970-01-01 UTC from which the document no longer opens; 0 means never.
        /// </summary>
        public long ExpiryDate { get; set; }
    }
}
