/*
 * Gathers machine details through WMI into a sectioned report, turns strings into hash digests,
 * and joins selected hardware values into description strings. BuildReportBytes queries three WMI
 * classes in a fixed order, adds at most one section per class, and serializes the report to a
 * byte array. SaveReportToFile gets its report from GetHardwareReport and serializes it through
 * SerializeReport, which is a separate route from BuildReportBytes. The four hash methods share
 * one pattern: cast to string, encode, hash, then shape the output. The two Build...FromFlags
 * methods share one joining rule and differ only in the first value and the separator strings.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
namespace Licensing
{
    internal sealed partial class Activation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildReportBytes()
        {
            // Every section below is written into this one report, so the order of the three
            // blocks sets the order of the report.
            Activation.ReportDocument report = new Activation.ReportDocument();
            // The WMI class name comes from the string table. GetInstances may return many
            // instances, but only the first one that is enumerated is read.
            System.Management.ManagementClass wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2012));
            System.Management.ManagementObjectCollection instances = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
            {
                // When the collection is empty, MoveNext returns false and this class adds no
                // section, so the report can hold fewer than three sections.
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject current = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection section = new Activation.ReportSection(Resources2.StringTable.GetString(2036));
                    // Each null check writes exactly one entry. A null property gives an entry
                    // with an empty value under one key. Otherwise the entry goes under another
                    // key, with the ToString of a property read by a third name. Either way this
                    // section always ends with three entries.
                    if (current[Resources2.StringTable.GetString(2048)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2132), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2076), current[Resources2.StringTable.GetString(2104)].ToString(), "");
                    if (current[Resources2.StringTable.GetString(2160)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2214), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2178), current[Resources2.StringTable.GetString(2196)].ToString(), "");
                    if (current[Resources2.StringTable.GetString(2232)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2346), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2270), current[Resources2.StringTable.GetString(2308)].ToString(), "");
                    // The section is attached only after all its entries are set. The order of the
                    // AddReportSection calls fixes the order of sections in the report.
                    AddReportSection(GetReportSections(report), section);
                }
            }
            // The wmiClass and instances variables are reused for the second class. Its section
            // gets a single entry, chosen by the same null-check rule.
            wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2384));
            instances = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject current = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection section = new Activation.ReportSection(Resources2.StringTable.GetString(2418));
                    if (current[Resources2.StringTable.GetString(2432)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2516), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2460), current[Resources2.StringTable.GetString(2488)].ToString(), "");
                    AddReportSection(GetReportSections(report), section);
                }
            }
            // The third class follows the same pattern as the first and gives a section with three
            // entries.
            wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2544));
            instances = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject current = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection section = new Activation.ReportSection(Resources2.StringTable.GetString(2578));
                    if (current[Resources2.StringTable.GetString(2600)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2684), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2628), current[Resources2.StringTable.GetString(2656)].ToString(), "");
                    if (current[Resources2.StringTable.GetString(2712)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2748), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2724), current[Resources2.StringTable.GetString(2736)].ToString(), "");
                    if (current[Resources2.StringTable.GetString(2760)] == null)
                        SetSectionEntry(section, Resources2.StringTable.GetString(2838), "", "");
                    else
                        SetSectionEntry(section, Resources2.StringTable.GetString(2786), current[Resources2.StringTable.GetString(2812)].ToString(), "");
                    AddReportSection(GetReportSections(report), section);
                }
            }
            // The report is written through a StreamWriter into an in-memory stream. ToArray
            // copies whatever bytes the stream holds when it is called.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.StreamWriter sw = new System.IO.StreamWriter(ms);
            SaveReportTo(report, sw);
            return ms.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HashObjectToText(object text)
        {
            // The (string) cast throws InvalidCastException if text holds any type other than
            // string.
            byte[] bytes = ((Encoding)GetUnicodeEncoding()).GetBytes((string)text);
            System.Security.Cryptography.HashAlgorithm sha256 = (HashAlgorithm)CreateSha256();
            byte[] hash = sha256.ComputeHash(bytes);
            // The digest goes through EncryptBytesToText, so the returned text is whatever that
            // method makes of the hash bytes. HashObjectToEncodedText gives Base64 instead.
            return (string)EncryptBytesToText(hash);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HashObjectBytes(object text)
        {
            byte[] bytes = ((Encoding)GetUnicodeEncoding()).GetBytes((string)text);
            System.Security.Cryptography.HashAlgorithm sha256 = (HashAlgorithm)CreateSha256();
            // Returns the raw digest. For the same input, this is the byte array that
            // HashObjectToText converts to text.
            return sha256.ComputeHash(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HashObjectBytesChecked(object text)
        {
            byte[] bytes = ((Encoding)GetUnicodeEncoding()).GetBytes((string)text);
            // Any return value of ReverseArray is discarded, so it can change the digest only
            // through changes it makes to bytes in place. That is why this method's result can
            // differ from HashObjectBytes for the same text.
            ReverseArray(bytes);
            System.Security.Cryptography.HashAlgorithm sha256 = (HashAlgorithm)CreateSha256();
            return sha256.ComputeHash(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HashObjectToEncodedText(object text)
        {
            byte[] bytes = ((Encoding)GetUnicodeEncoding()).GetBytes((string)text);
            System.Security.Cryptography.HashAlgorithm sha256 = (HashAlgorithm)CreateSha256();
            byte[] hash = sha256.ComputeHash(bytes);
            // Base64 turns an n-byte digest into 4*ceil(n/3) characters. For example, 32 bytes
            // become 44 characters, ending in one '=' pad.
            return System.Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Joins the selected values in a fixed order: machine model, CPU name, CPU info, disk model.
        /// If every flag is false, the result is an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildDescriptionFromFlags(bool useMachineModel, bool useCpuName, bool useCpuInfo, bool useDiskModel)
        {
            // Starting from an empty string lets the Length checks below add a separator only
            // between values, never before the first one.
            string returnString = "";
            if (useMachineModel == true)
            {
                returnString = (string)GetMachineModel();
            }

            if (useCpuName == true)
            {
                // Each separator belongs to the value that follows it. With flags (false, true,
                // false, true), the result is the CPU name with no prefix, then the 2876
                // separator, then the disk model.
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2864));
                }
                returnString = String.Concat(returnString, GetCpuName());
            }

            // If an earlier value came back as an empty string, Length stays 0 and no separator is
            // added before the CPU info.
            if (useCpuInfo == true)
            {
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2870));
                }
                returnString = String.Concat(returnString, GetCpuInfo());
            }
            if (useDiskModel == true)
            {
                // The disk model is always last, so its separator appears only when at least one
                // earlier value added text.
                if (returnString.Length > 0)
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2876));
                returnString = String.Concat(returnString, GetDiskModel());
            }
            return returnString;
        }

        /// <summary>
        /// Follows the same rules as BuildDescriptionFromFlags. It differs only in the first value
        /// (the drive serial in place of the machine model) and in the separator strings. The CPU
        /// and disk values come from the same sources as in the description.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildSummaryFromFlags(bool useDriveSerial, bool useCpuName, bool useCpuInfo, bool useDiskModel)
        {
            string returnString = "";
            if (useDriveSerial == true)
            {
                // The drive serial takes the first slot here, where BuildDescriptionFromFlags puts
                // the machine model. When this flag is false, the CPU name (if selected) starts
                // the string.
                returnString = (string)GetDriveSerial();
            }

            if (useCpuName == true)
            {
                if (returnString.Length > 0)
                {
                    // These separators come from different string-table entries than those in
                    // BuildDescriptionFromFlags. So the same flags and the same CPU and disk
                    // values still give different text in the two methods.
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2882));
                }
                returnString = String.Concat(returnString, GetCpuName());
            }

            if (useCpuInfo == true)
            {
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2888));
                }
                returnString = String.Concat(returnString, GetCpuInfo());
            }
            if (useDiskModel == true)
            {
                if (returnString.Length > 0)
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2894));
                returnString = String.Concat(returnString, GetDiskModel());
            }
            return returnString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveReportToFile(object path)
        {
            // The report bytes come from CollectHardwareReport, not from BuildReportBytes on this
            // instance.
            Activation.ReportDocument report = (Activation.ReportDocument)GetHardwareReport();
            // The bytes saved to the file come from SerializeReport, not from the StreamWriter
            // route in BuildReportBytes, so the file format follows that serializer.
            byte[] reportBytes = (byte[])SerializeReport(report);
            // FileMode.Create replaces an existing file at path or creates a new one. The whole
            // byte array is written in a single call.
            System.IO.FileStream fs = new System.IO.FileStream((string)path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
            fs.Write(reportBytes, 0, reportBytes.Length);
            fs.Close();
        }
    }
}
