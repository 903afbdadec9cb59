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
        /// <summary>
        /// Builds the activation report from three WMI classes, in a fixed order. For each class
        /// only the first instance returned is read. A class with no instances adds no section and
        /// raises no error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildReportBytes()
        {
            // Every section below is written into this one source, so the order of the three
            // blocks sets the order of the report.
            Activation.ReportDocument configInfo = new Activation.ReportDocument();
            System.Management.ManagementClass wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2012));
            System.Management.ManagementObjectCollection moc = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject mo = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection wmiQuery = new Activation.ReportSection(Resources2.StringTable.GetString(2036));
                    // A missing property still produces an entry, with an empty value. This keeps
                    // the same set of keys in the report whether or not the machine exposes the
                    // value.
                    if (mo[Resources2.StringTable.GetString(2048)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2132), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2076), mo[Resources2.StringTable.GetString(2104)].ToString(), "");
                    if (mo[Resources2.StringTable.GetString(2160)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2214), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2178), mo[Resources2.StringTable.GetString(2196)].ToString(), "");
                    if (mo[Resources2.StringTable.GetString(2232)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2346), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2270), mo[Resources2.StringTable.GetString(2308)].ToString(), "");
                    // The section is written only after all of its properties are set. Moving this
                    // call above the property checks would write a section with fewer entries.
                    WriteHostTo(ReadHostValues(configInfo), wmiQuery);
                }
            }
            wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2384));
            moc = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject moCpu = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection wmiQuery = new Activation.ReportSection(Resources2.StringTable.GetString(2418));
                    if (moCpu[Resources2.StringTable.GetString(2432)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2516), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2460), moCpu[Resources2.StringTable.GetString(2488)].ToString(), "");
                    WriteHostTo(ReadHostValues(configInfo), wmiQuery);
                }
            }
            wmiClass = new System.Management.ManagementClass(Resources2.StringTable.GetString(2544));
            moc = wmiClass.GetInstances();
            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    System.Management.ManagementObject mohdd = (System.Management.ManagementObject)enumerator.Current;
                    Activation.ReportSection wmiQuery = new Activation.ReportSection(Resources2.StringTable.GetString(2578));
                    if (mohdd[Resources2.StringTable.GetString(2600)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2684), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2628), mohdd[Resources2.StringTable.GetString(2656)].ToString(), "");
                    if (mohdd[Resources2.StringTable.GetString(2712)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2748), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2724), mohdd[Resources2.StringTable.GetString(2736)].ToString(), "");
                    if (mohdd[Resources2.StringTable.GetString(2760)] == null)
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2838), "", "");
                    else
                        SetHostValues(wmiQuery, Resources2.StringTable.GetString(2786), mohdd[Resources2.StringTable.GetString(2812)].ToString(), "");
                    WriteHostTo(ReadHostValues(configInfo), wmiQuery);
                }
            }
            // The bytes are taken from the memory stream after the writer has filled it. The
            // result has no fixed length; it depends on the collected values.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.StreamWriter sw = new System.IO.StreamWriter(ms);
            WriteReaderTo(configInfo, sw);
            return ms.ToArray();
        }

        /// <summary>
        /// Casts the argument to string, so any other type throws InvalidCastException. A null
        /// string makes Encoding.GetBytes throw ArgumentNullException. The same holds for the three
        /// hash methods below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HashObjectToText(object e)
        {
            byte[] o = ((Encoding)GetUnicodeEncoding()).GetBytes((string)e);
            System.Security.Cryptography.HashAlgorithm x = (HashAlgorithm)CreateSha256();
            // SHA-256 always yields 32 bytes, whatever the input length.
            byte[] m = x.ComputeHash(o);
            return (string)HashToHexText(m);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HashObjectBytes(object e)
        {
            byte[] o = ((Encoding)GetUnicodeEncoding()).GetBytes((string)e);
            System.Security.Cryptography.HashAlgorithm x = (HashAlgorithm)CreateSha256();
            byte[] m = x.ComputeHash(o);
            return m;
        }

        /// <summary>
        /// The encoded bytes are reversed before hashing. The digest for a given string therefore
        /// differs from HashObjectBytes, and the two results cannot be compared with each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HashObjectBytesChecked(object e)
        {
            byte[] o = ((Encoding)GetUnicodeEncoding()).GetBytes((string)e);
            ReverseArray(o);
            System.Security.Cryptography.HashAlgorithm x = (HashAlgorithm)CreateSha256();
            byte[] m = x.ComputeHash(o);
            return m;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HashObjectToEncodedText(object e)
        {
            byte[] o = ((Encoding)GetUnicodeEncoding()).GetBytes((string)e);
            System.Security.Cryptography.HashAlgorithm x = (HashAlgorithm)CreateSha256();
            byte[] m = x.ComputeHash(o);
            // Base64 of the 32-byte digest is always 44 characters, ending in one '=' padding
            // character.
            return System.Convert.ToBase64String(m);
        }

        /// <summary>
        /// Joins the selected values in a fixed order: first value, CPU name, CPU info, disk model.
        /// If every flag is false, the result is an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildDescriptionFromFlags(bool objMachineModelName, bool objCPUName, bool objCPUInfo, bool objHardDiskModel)
        {
            string returnString = "";
            if (objMachineModelName == true)
            {
                returnString = (string)GetStaticValueOne();
            }

            if (objCPUName == true)
            {
                // A separator is added only when text already precedes the item. The result
                // therefore never starts with a separator, even when the first flag is false.
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2864));
                }
                returnString = String.Concat(returnString, GetStaticValueTwo());
            }

            if (objCPUInfo == true)
            {
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2870));
                }
                returnString = String.Concat(returnString, GetStaticValueThree());
            }
            if (objHardDiskModel == true)
            {
                if (returnString.Length > 0)
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2876));
                returnString = String.Concat(returnString, GetStaticValueFour());
            }
            return returnString;
        }

        /// <summary>
        /// Follows the same rules as BuildDescriptionFromFlags. It differs only in the first value
        /// and in the separator strings. The CPU and disk values come from the same sources as in
        /// the description.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildSummaryFromFlags(bool objMachineModelName, bool objCPUName, bool objCPUInfo, bool objHardDiskModel)
        {
            string returnString = "";
            if (objMachineModelName == true)
            {
                returnString = (string)GetStaticValueFive();
            }

            if (objCPUName == true)
            {
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2882));
                }
                returnString = String.Concat(returnString, GetStaticValueTwo());
            }

            if (objCPUInfo == true)
            {
                if (returnString.Length > 0)
                {
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2888));
                }
                returnString = String.Concat(returnString, GetStaticValueThree());
            }
            if (objHardDiskModel == true)
            {
                if (returnString.Length > 0)
                    returnString = String.Concat(returnString, Resources2.StringTable.GetString(2894));
                returnString = String.Concat(returnString, GetStaticValueFour());
            }
            return returnString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveReportToFile(object e)
        {
            // The report bytes come from the holder for the default source, not from
            // BuildReportBytes on this instance.
            Activation.ReportDocument obj = (Activation.ReportDocument)GetDefaultKeyName();
            byte[] objData = (byte[])GetHolderValue(obj);
            // FileMode.Create replaces the contents of an existing file at this path. The cast
            // requires the argument to be a path string.
            System.IO.FileStream fs = new System.IO.FileStream((string)e, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
            fs.Write(objData, 0, objData.Length);
            fs.Close();
        }
    }
}
