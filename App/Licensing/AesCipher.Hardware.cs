using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Licensing
{
    // The hardware values of ComputeMd5Hex, BuildSummary, BuildAlternateSummary and
    // ComputeMd5Digest, numbered as their twins GetStaticValueTwo to Ten on the Activation copy, and the
    // storage query behind GetHardwareFingerprint.
    internal sealed partial class AesCipher
    {
        // CPU name: both copies lacked its reader; it is written once, on the Activation copy.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSecondaryValue() { return global::Licensing.Activation.ReadCpuName(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSenaryValue()
        {
            if (!CachedFlag05)
            {
                CachedFlag05 = true;
                CachedText5 = AdapterQuery.GetMacAddress();
            }
            return CachedText5;
        }

        // QueryFirstNonEmptyProperty: written once, on the Activation copy.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSeptenaryValue() { return global::Licensing.Activation.ReadFirstNonEmptyProperty(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetOctonaryValue() { return GetDiskSerial(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetNonaryValue() { return GetDiskSerialFallback(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSpecialValue() { return GetMacAddress(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCachedToken() { return GetHardwareFingerprint(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetConfigurationValue() { return DiskDeviceNative.ReadDeviceSerial(); }

        // STORAGE_PROPERTY_ID and STORAGE_QUERY_TYPE slots of StoragePropertyQuery.
        private enum StoragePropertyId { StorageDeviceProperty = 0 }
        private enum DiskQueryFlag { PropertyStandardQuery = 0 }

        internal partial class DiskDeviceNative
        {
            /// <summary>
            /// Serial number of the first physical drive, from its storage device descriptor. The
            /// code holds no device path, so the Win32 one is written here. A failing call throws
            /// (DllNotFoundException where kernel32 is absent); both callers catch.
            /// </summary>
            internal static string ReadDeviceSerial()
            {
                IntPtr device = CreateFile(@"\\.\PhysicalDrive0", 0, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                if (device.ToInt64() == InvalidHandleValue)
                    throw new Win32Exception();
                StoragePropertyQuery query = new StoragePropertyQuery();
                query.Key = StoragePropertyId.StorageDeviceProperty;
                query.Value = DiskQueryFlag.PropertyStandardQuery;
                int querySize = Marshal.SizeOf(query);
                IntPtr input = Marshal.AllocHGlobal(querySize);
                IntPtr output = Marshal.AllocHGlobal(1024);
                try
                {
                    Marshal.StructureToPtr(query, input, false);
                    uint returned = 0;
                    if (!DeviceIoControl(device, IoctlStorageQueryProperty, input, (uint)querySize, output, 1024, ref returned, IntPtr.Zero))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    StorageBuffer descriptor = (StorageBuffer)Marshal.PtrToStructure(output, typeof(StorageBuffer));
                    // Extent is the serial number's offset in the descriptor; 0 means none.
                    return descriptor.Extent == 0 ? "" : Marshal.PtrToStringAnsi(new IntPtr(output.ToInt64() + descriptor.Extent)).Trim();
                }
                finally
                {
                    Marshal.FreeHGlobal(input);
                    Marshal.FreeHGlobal(output);
                    CloseHandle(device);
                }
            }
        }
    }
}
