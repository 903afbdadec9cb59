/*
 * Reads hardware details through WMI (System.Management) and converts activation data between
 * bytes and text. QueryFirstNonEmptyProperty scans the instances of one class for the first
 * non-empty property value, while CollectHardwareReport reads the first instance of three classes
 * into report sections. EncodeDate packs a date into four bytes and passes them to
 * EncryptBytesToText. DecodeDate parses text made of three-character decimal groups, decrypts the
 * bytes through DecryptStream and reads the year, month and day from them. The other methods turn
 * byte arrays into text, either by formatting each byte or by passing them through EncryptStream
 * and BytesToString.
 */
using System;

using System.IO;

using System.Management;

using System.Runtime.CompilerServices;

namespace Licensing
{
    internal sealed partial class Activation
    {
        /// <summary>
        /// Returns the first non-empty text value found across the instances of one WMI class,
        /// taken in enumeration order so the earliest qualifying instance wins. It returns "" when
        /// no instance has such a value, or when creating the class or fetching its instances
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string QueryFirstNonEmptyProperty()
        {
            string result;
            try
            {
                string value = string.Empty;
                ManagementClass managementClass = new ManagementClass(Resources2.StringTable.GetString(5184));
                ManagementObjectCollection instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    // Each instance has its own try block, so an instance whose property lookup or
                    // ToString throws is skipped and the scan moves on to the next one.
                    while (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        try
                        {
                            if (value == string.Empty)
                            {
                                if (current.Properties[Resources2.StringTable.GetString(5218)] != null
                                    && current.Properties[Resources2.StringTable.GetString(5246)].Value != null)
                                {
                                    value = current.Properties[Resources2.StringTable.GetString(5274)].Value.ToString();
                                    // An empty value does not count. The loop stops only on text
                                    // of length one or more; otherwise value goes back to empty
                                    // and the next instance is tried.
                                    if (value.Length != 0)
                                        break;
                                    value = string.Empty;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed even when the loop ends by break or by an
                    // exception from MoveNext, which then reaches the outer catch.
                    if (enumerator != null)
                        enumerator.Dispose();
                }
                if (value == string.Empty)
                    value = "";
                result = value;
            }
            catch
            {
                // A failure outside the per-instance block yields "" rather than an exception, so
                // callers get the same result as for a class with no usable value.
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Runs three independent queries. Each sits in its own try block, so a failing or empty
        /// class only leaves its part out, and a partially filled report is still returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ReportDocument CollectHardwareReport()
        {
            ReportDocument report = new ReportDocument();
            // Declared once and reassigned at the start of each of the three blocks below, before
            // any use within that block.
            ManagementObjectCollection instances = null;
            ManagementClass managementClass = null;

            try
            {
                managementClass = new ManagementClass(Resources2.StringTable.GetString(5302));
                instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    // Only the first instance is read. A class with no instances adds no section,
                    // and any further instances are ignored.
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        ReportSection section = new ReportSection(Resources2.StringTable.GetString(5326));

                        // A null property value still calls SetSectionEntry, with a separate label
                        // and empty text, instead of leaving the property out of the section.
                        if (current.Properties[Resources2.StringTable.GetString(5338)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(5422), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(5366), current.Properties[Resources2.StringTable.GetString(5394)].Value.ToString(), "");

                        if (current.Properties[Resources2.StringTable.GetString(5450)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(5504), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(5468), current.Properties[Resources2.StringTable.GetString(5486)].Value.ToString(), "");

                        if (current.Properties[Resources2.StringTable.GetString(5522)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(5636), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(5560), current.Properties[Resources2.StringTable.GetString(5598)].Value.ToString(), "");

                        // A section is added only after all of its properties are set, so a failure
                        // partway through a block adds nothing from that block.
                        AddReportSection(GetReportSections(report), section);
                    }
                }
                finally
                {
                    if (enumerator != null)
                        enumerator.Dispose();
                }
            }
            catch
            {
            }

            try
            {
                // The second query works the same way but reads a single property of the first
                // instance.
                managementClass = new ManagementClass(Resources2.StringTable.GetString(5674));
                instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        ReportSection section = new ReportSection(Resources2.StringTable.GetString(5708));

                        if (current.Properties[Resources2.StringTable.GetString(5722)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(5806), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(5750), current.Properties[Resources2.StringTable.GetString(5778)].Value.ToString(), "");

                        AddReportSection(GetReportSections(report), section);
                    }
                }
                finally
                {
                    if (enumerator != null)
                        enumerator.Dispose();
                }
            }
            catch
            {
            }

            try
            {
                // The third query reads three properties. If any read throws, this whole section
                // is dropped, while sections added by the first two queries stay in the report.
                managementClass = new ManagementClass(Resources2.StringTable.GetString(5834));
                instances = managementClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator();
                try
                {
                    if (enumerator.MoveNext())
                    {
                        ManagementObject current = (ManagementObject)enumerator.Current;
                        ReportSection section = new ReportSection(Resources2.StringTable.GetString(5868));

                        if (current.Properties[Resources2.StringTable.GetString(5890)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(5974), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(5918), current.Properties[Resources2.StringTable.GetString(5946)].Value.ToString(), "");

                        if (current.Properties[Resources2.StringTable.GetString(6002)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(6038), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(6014), current.Properties[Resources2.StringTable.GetString(6026)].Value.ToString(), "");

                        if (current.Properties[Resources2.StringTable.GetString(6050)].Value == null)
                            SetSectionEntry(section, Resources2.StringTable.GetString(6128), "", "");
                        else
                            SetSectionEntry(section, Resources2.StringTable.GetString(6076), current.Properties[Resources2.StringTable.GetString(6102)].Value.ToString(), "");

                        AddReportSection(GetReportSections(report), section);
                    }
                }
                finally
                {
                    if (enumerator != null)
                        enumerator.Dispose();
                }
            }
            catch
            {
            }

            return report;
        }

        /// <summary>
        /// Formats each byte of the BuildReportBytes result with a format string from the table and
        /// joins the pieces in byte order. An empty byte array gives "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToHexString()
        {
            byte[] reportBytes = BuildReportBytes();
            string hex = "";

            int i = 0;
            while (i < reportBytes.Length)
            {
                hex = hex + reportBytes[i].ToString(Resources2.StringTable.GetString(6154));
                i += 1;
            }

            return hex;
        }

        /// <summary>
        /// Stores the year as two bytes, followed by the month (1 to 12) and day (1 to 31), which
        /// always fit in a byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeDate(DateTime date)
        {
            byte[] dateBytes = new byte[4];
            // The formatted year text is split into its first two and next two characters, and
            // each piece is parsed as a decimal number. Year text of 2024, for example, gives the
            // bytes 20 and 24. Text shorter than four characters makes Substring throw
            // ArgumentOutOfRangeException.
            dateBytes[0] = Convert.ToByte(date.Year.ToString(Resources2.StringTable.GetString(6162)).Substring(0, 2));
            dateBytes[1] = Convert.ToByte(date.Year.ToString(Resources2.StringTable.GetString(6170)).Substring(2, 2));
            dateBytes[2] = (byte)date.Month;
            dateBytes[3] = (byte)date.Day;
            return (string)EncryptBytesToText(dateBytes);
        }

        /// <summary>
        /// Expects a string of three-character decimal groups, each from 0 to 255; for example
        /// "020024" gives the bytes 20 and 24. Characters after the last full group are dropped by
        /// the integer division. A null argument fails on Length, and a group that is not a number
        /// or exceeds 255 makes Convert.ToByte throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime DecodeDate(object encoded)
        {
            string encodedText = (string)encoded;
            byte[] buffer = new byte[encodedText.Length / 3];

            int i = 0;
            while (i < encodedText.Length / 3)
            {
                buffer[i] = Convert.ToByte(encodedText.Substring(i * 3, 3));
                i += 1;
            }

            // The stream is rewound after writing so that reading begins at position 0 rather than
            // at the end, where Write left the position.
            MemoryStream stream = new MemoryStream();
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0L, SeekOrigin.Begin);

            Activation activation = new Activation();
            buffer = (byte[])DecryptStream(activation, stream, true);
            // The year comes from formatting the first two decrypted bytes and parsing the joined
            // text, so 20 and 24 written as plain digits give 2024. Bytes 2 and 3 become the month
            // and day, and an invalid combination makes the DateTime constructor throw
            // ArgumentOutOfRangeException. Fewer than four decrypted bytes cause
            // IndexOutOfRangeException.
            return new DateTime(Convert.ToInt32(buffer[0].ToString(Resources2.StringTable.GetString(6178)) + buffer[1].ToString(Resources2.StringTable.GetString(6186))), (int)buffer[2], (int)buffer[3]);
        }

        /// <summary>
        /// Uses the same per-byte formatting as ToHexString but on an array the caller supplies.
        /// The argument must be a byte[]: Length is read through Array and each element through a
        /// byte[] cast, and null fails on Length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BytesToHex(object bytes)
        {
            string hex = "";

            int i = 0;
            while (i < ((Array)bytes).Length)
            {
                hex = hex + ((byte[])bytes)[i].ToString(Resources2.StringTable.GetString(6194));
                i += 1;
            }

            return hex;
        }

        /// <summary>
        /// Copies the bytes into a new MemoryStream, rewinds it to position 0, and passes it with a
        /// new Activation instance to EncryptStream. BytesToString then turns the result into text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PackToString(object data)
        {
            var stream = new MemoryStream();
            stream.Write((byte[])data, 0, ((Array)data).Length);
            stream.Seek(0L, SeekOrigin.Begin);

            Activation activation = new Activation();
            return (string)BytesToString(EncryptStream(activation, stream, true));
        }
    }
}
