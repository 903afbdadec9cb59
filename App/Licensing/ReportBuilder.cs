/*
 * Reads license settings from a section of a ReportDocument and copies each one into the builder's
 * properties, falling back to a fixed default when an entry is missing or fails to convert. Each
 * setting is parsed in its own try block, so one bad entry leaves the others loaded. Some flags
 * default to false when absent and others to true. It then rebuilds an embedded document from a
 * digit string and refills the Lookup hashtable from a pipe-separated list.
 */
using System;
using System.IO;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        internal sealed partial class ReportBuilder
        {
            public void LoadLicense(ReportDocument e)
            {
                // The section is looked up once from the document root, and every setting below is
                // read from it by key.
                ReportSection o = (ReportSection)ParseText(GetRoot(e), Literals.LiteralTable.GetString(29202));
                // IsActive changes only when the entry exists and is non-empty; otherwise it keeps
                // its earlier value, and a conversion failure sets it to false.
                try { if (o[Literals.LiteralTable.GetString(29238)] != null && ((string)o[Literals.LiteralTable.GetString(29280)]).Length > 0) IsActive = Convert.ToBoolean(o[Literals.LiteralTable.GetString(29322)]); } catch { IsActive = false; }
                try
                {
                    if (o[Literals.LiteralTable.GetString(29364)] != null)
                    {
                        // The date string is read by position: characters 0–3 are the year, 4–5
                        // the month and 6–7 the day. A short string or an impossible date throws,
                        // and the empty catch leaves ExpiresOn unchanged.
                        string ap = ((string)o[Literals.LiteralTable.GetString(29424)]).Substring(0, 4),
                               aq = ((string)o[Literals.LiteralTable.GetString(29484)]).Substring(4, 2),
                               ar = ((string)o[Literals.LiteralTable.GetString(29544)]).Substring(6, 2);
                        ExpiresOn = new DateTime(Convert.ToInt32(ap), Convert.ToInt32(aq), Convert.ToInt32(ar));
                    }
                }
                catch { }
                // This call has no try block, so an exception thrown here ends LoadLicense before
                // any later setting is read.
                SetLabel(Handle, o[Literals.LiteralTable.GetString(29604)]);
                try { AllowApi = o[Literals.LiteralTable.GetString(29626)] != null && Convert.ToBoolean(o[Literals.LiteralTable.GetString(29676)]); } catch { AllowApi = false; }
                try { AllowExport = o[Literals.LiteralTable.GetString(29726)] != null && Convert.ToBoolean(o[Literals.LiteralTable.GetString(29764)]); } catch { AllowExport = false; }
                try { AllowImport = o[Literals.LiteralTable.GetString(29802)] == null || Convert.ToBoolean(o[Literals.LiteralTable.GetString(29840)]); } catch { AllowImport = true; }
                try { eIkROostk8 = o[Literals.LiteralTable.GetString(29878)] == null || Convert.ToBoolean(o[Literals.LiteralTable.GetString(29920)]); } catch { eIkROostk8 = true; }
                try { AllowBackup = o[Literals.LiteralTable.GetString(29962)] == null || Convert.ToBoolean(o[Literals.LiteralTable.GetString(30000)]); } catch { AllowBackup = true; }
                try { AllowTeams = o[Literals.LiteralTable.GetString(30038)] != null && Convert.ToBoolean(o[Literals.LiteralTable.GetString(30092)]); } catch { AllowTeams = false; }
                // The entry must match a TrialLimit member name, because Enum.Parse throws on an
                // unknown name and the catch then falls back to Trial_Days.
                try { Alignment = o[Literals.LiteralTable.GetString(30146)] != null ? (TrialLicensing.TrialLimit)Enum.Parse(typeof(TrialLicensing.TrialLimit), (string)o[Literals.LiteralTable.GetString(30196)]) : TrialLicensing.TrialLimit.Trial_Days; } catch { Alignment = TrialLicensing.TrialLimit.Trial_Days; }
                try { Revision = o[Literals.LiteralTable.GetString(30246)] != null ? Convert.ToInt32(o[Literals.LiteralTable.GetString(30296)]) : 1; } catch { Revision = 1; }
                try { AllowReports = o[Literals.LiteralTable.GetString(30346)] != null && Convert.ToBoolean(o[Literals.LiteralTable.GetString(30408)]); } catch { AllowReports = false; }
                try { IsFlagged = o[Literals.LiteralTable.GetString(30470)] == null || Convert.ToBoolean(o[Literals.LiteralTable.GetString(30542)]); } catch { IsFlagged = true; }
                // When IsFlagged is set, Owner comes from a new LicenseKey instead of the stored
                // entry. The else branch has no try block, so a decoding failure propagates to the
                // caller.
                if (IsFlagged)
                    Owner = new LicenseKey().GetKeyBytes();
                else
                    Owner = (byte[])FromBase64Bytes(o[Literals.LiteralTable.GetString(30614)]);
                try { AllowPlugins = o[Literals.LiteralTable.GetString(30662)] != null && Convert.ToBoolean(o[Literals.LiteralTable.GetString(30742)]); } catch { AllowPlugins = false; }
                try { MaxUsers = o[Literals.LiteralTable.GetString(30822)] != null ? Convert.ToInt32(o[Literals.LiteralTable.GetString(30870)]) : 1; } catch { MaxUsers = 1; }
                try { BottomMargin = o[Literals.LiteralTable.GetString(30918)] != null ? Convert.ToInt32(o[Literals.LiteralTable.GetString(30976)]) : 5; } catch { BottomMargin = 5; }
                // If the lookup throws, CheckData is set to an empty string.
                try { CheckData = o[Literals.LiteralTable.GetString(31034)]; } catch { CheckData = ""; }
                try
                {
                    // Destination is cleared first, so a missing or malformed entry leaves it null
                    // rather than holding an older document.
                    Destination = null;
                    if (o[Literals.LiteralTable.GetString(31078)] != null)
                    {
                        string @as = (string)o[Literals.LiteralTable.GetString(31118)];
                        // Each byte is three decimal digits, so "072101" gives the bytes 72 and
                        // 101. Integer division drops one or two trailing digits, and a group
                        // above 255 makes Convert.ToByte throw.
                        byte[] at = new byte[@as.Length / 3];
                        for (int au = 0; au < at.Length; au++)
                        {
                            string av = @as.Substring(au * 3, 3);
                            at[au] = Convert.ToByte(av);
                        }
                        MemoryStream aw = new MemoryStream();
                        aw.Write(at, 0, at.Length);
                        // The stream is rewound so ReportDocument reads the bytes from the start.
                        aw.Position = 0L;
                        Destination = new ReportDocument(aw);
                    }
                }
                catch { }
                try
                {
                    // Lookup is emptied before it is refilled. If the entry is missing, Split
                    // throws on null and Lookup stays empty.
                    ClearHashtable(Lookup);
                    string ax = (string)o[Literals.LiteralTable.GetString(31158)];
                    string[] ay = ax.Split(new char[] { '|' });
                    // Items pair up as key, value, key, value. An odd trailing item is ignored, so
                    // "a|b|c" adds only one pair.
                    for (int az = 0; az < ay.Length / 2; az++)
                    {
                        AddHashEntry(Lookup, ay[az * 2].Replace(Literals.LiteralTable.GetString(31216), Literals.LiteralTable.GetString(31232)).Replace(Literals.LiteralTable.GetString(31238), Literals.LiteralTable.GetString(31254)), ay[az * 2 + 1].Replace(Literals.LiteralTable.GetString(31260), Literals.LiteralTable.GetString(31276)).Replace(Literals.LiteralTable.GetString(31282), Literals.LiteralTable.GetString(31298)));
                    }
                }
                catch { }
            }
        }
    }
}
