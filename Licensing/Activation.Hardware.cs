using System;
using System.Management;
using System.Runtime.CompilerServices;

namespace Licensing
{
    // Machine identity: the cached hardware values, the four flag builders, and the text helpers
    // of the WMI readers in Activation.Identifiers.cs.
    internal sealed partial class Activation
    {
        // One text and flag pair per cached reader, and three pairs that nothing reads; the static
        // constructor sets them all to "" and false.
        private static string firstIdentifier;
        private static bool firstIdentifierReady;
        private static string secondIdentifier;
        private static bool secondIdentifierReady;
        private static string associatedIdentifier;
        private static bool associatedIdentifierReady;
        private static string driveSerial;
        private static bool driveSerialReady;
        private static string machineModel;
        private static bool machineModelReady;
        private static string cpuName;
        private static bool cpuNameReady;
        private static string cpuInfo;
        private static bool cpuInfoReady;
        private static string diskModel;
        private static bool diskModelReady;
        private static string adapterAddress;
        private static bool adapterAddressReady;
        private static string firstNonEmptyProperty;
        private static bool firstNonEmptyPropertyReady;
        // The next three pairs are only set by the static constructor; no code reads them.
        private static string spareText;
        private static bool spareReady;
        private static string unusedText;
        private static bool unusedReady;
        private static string reservedText;
        private static bool reservedReady;

        // Machine model, CPU name, CPU info and hard-disk model, as BuildDescriptionFromFlags names
        // them. The code holds no WMI names for these four, so the Win32 ones are written here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadMachineModel() { return ReadOnce(ref machineModel, ref machineModelReady, () => ReadFirstValue("Win32_ComputerSystem", "Model")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadCpuName() { return ReadOnce(ref cpuName, ref cpuNameReady, () => ReadFirstValue("Win32_Processor", "Name")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadCpuInfo() { return ReadOnce(ref cpuInfo, ref cpuInfoReady, () => ReadFirstValue("Win32_Processor", "ProcessorId")); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadDiskModel() { return ReadOnce(ref diskModel, ref diskModelReady, () => ReadFirstValue("Win32_DiskDrive", "Model")); }
        // The first adapter's address through iphlpapi, as AdapterQuery.ReadAdapterAddress gives it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadAdapterAddress() { return ReadOnce(ref adapterAddress, ref adapterAddressReady, MacAddressReader.ReadMacAddress); }
        // QueryFirstNonEmptyProperty, whose class and property are hidden texts.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadFirstNonEmptyProperty() { return ReadOnce(ref firstNonEmptyProperty, ref firstNonEmptyPropertyReady, QueryFirstNonEmptyProperty); }

        // The serial of the first physical drive, from AesCipher.DiskDeviceNative; ReadDriveSerial
        // caches it and catches its throws.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string QueryDriveSerial() { return App.Licensing.AesCipher.DiskDeviceNative.ReadDeviceSerial(); }

        // The flag is set before the read, so the first answer, even "", is kept for the process.
        private static string ReadOnce(ref string cache, ref bool ready, Func<string> read)
        {
            if (!ready)
            {
                ready = true;
                cache = read();
            }
            return cache;
        }

        /// <summary>
        /// QueryFirstNonEmptyProperty with the class and property as arguments: the first instance
        /// whose property holds a non-empty text gives it; a failing instance is skipped, and a
        /// failing query (WMI absent) gives "".
        /// </summary>
        internal static string ReadFirstValue(string className, string property)
        {
            try
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = new ManagementClass(className).GetInstances().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        try
                        {
                            object value = enumerator.Current.Properties[property].Value;
                            if (value != null && value.ToString().Length != 0)
                                return value.ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        // The four flag builders call the AesCipher methods of the same name.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth) { return App.Licensing.AesCipher.BuildSummary(useFirst, useSecond, useThird, useFourth); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildAlternateSummary(bool useFirst, bool useSecond, bool useThird, bool useFourth) { return App.Licensing.AesCipher.BuildAlternateSummary(useFirst, useSecond, useThird, useFourth); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComputeMd5Hex(bool useFirst, bool useSecond, bool useThird, bool useFourth) { return App.Licensing.AesCipher.ComputeMd5Hex(useFirst, useSecond, useThird, useFourth); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ComputeMd5Digest(bool useFirst, bool useSecond, bool useThird, bool useFourth) { return App.Licensing.AesCipher.ComputeMd5Digest(useFirst, useSecond, useThird, useFourth); }

        // True when the texts differ: the callers skip an entry when it is false.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TextsDiffer(object text, object other) { return (string)text != (string)other; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string NormalizeText(object text) { return ((string)text).ToUpper(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string TrimText(object text) { return ((string)text).Trim(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char ToCharacter(int code) { return Convert.ToChar(code); }
    }
}
