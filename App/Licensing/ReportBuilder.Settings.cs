/*
 * Property bag for licence values such as flags, limits, dates and lookup data; Handle and Lookup
 * are created with the object, so they are never null until a caller reassigns them.
 */
using System;
using System.Collections;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        /// <summary>
        /// The licence settings that LoadLicense fills.
        /// </summary>
        internal sealed partial class ReportBuilder
        {
            public bool IsActive { get; set; }
            public DateTime ExpiresOn { get; set; }
            // The licence key that LoadLicense hands its key text to.
            public LicenseKey Handle { get; set; } = new LicenseKey();
            public bool AllowApi { get; set; }
            public bool AllowExport { get; set; }
            public bool AllowImport { get; set; }
            public bool eIkROostk8 { get; set; }
            public bool AllowBackup { get; set; }
            public bool AllowTeams { get; set; }
            public TrialLicensing.TrialLimit Alignment { get; set; }
            public int Revision { get; set; }
            public bool AllowReports { get; set; }
            public bool IsFlagged { get; set; }
            public byte[] Owner { get; set; }
            public bool AllowPlugins { get; set; }
            public int MaxUsers { get; set; }
            public int BottomMargin { get; set; }
            public string CheckData { get; set; }
            public ReportDocument Destination { get; set; }
            public Hashtable Lookup { get; set; } = new Hashtable();

            /// <summary>
            /// Casts e to ReportDocument, so any other argument throws InvalidCastException; the
            /// result is that document's Sections.
            /// </summary>
            internal static object GetRoot(object e)
            {
                return ((ReportDocument)e).Sections;
            }
        }
    }
}
