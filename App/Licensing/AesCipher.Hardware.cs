using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Licensing
{
    // The machine values hashed and joined by ComputeMd5Hex, BuildSummary, BuildAlternateSummary
    // and ComputeMd5Digest, and the storage query behind ReadHardwareFingerprint.
    internal sealed partial class AesCipher
    {
        // The CPU name, read by the Activation class.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCpuName() { return global::Licensing.Activation.ReadCpuName(); }

        // The first network adapter's address, read once; the first answer, even "", is kept.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAdapterAddress()
        {
            if (!adapterAddressRead)
            {
                adapterAddressRead = true;
                adapterAddress = AdapterQuery.ReadAdapterAddress();
            }
            return adapterAddress;
        }

        // The first non-empty value of a WMI property, read by the Activation class.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFirstNonEmptyProperty() { return global::Licensing.Activation.ReadFirstNonEmptyProperty(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDiskSerial() { return ReadDiskSerial(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDiskSerialFallback() { return ReadDiskSerialFallback(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMacAddress() { return ReadMacAddress(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetHardwareFingerprint() { return ReadHardwareFingerprint(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetDeviceSerial() { return DiskDeviceNative.ReadDeviceSerial(); }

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
                query.PropertyId = StoragePropertyId.StorageDeviceProperty;
                query.QueryType = DiskQueryFlag.PropertyStandardQuery;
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
                    // SerialNumberOffset is the serial number's offset in the descriptor; 0 means none.
                    return descriptor.SerialNumberOffset == 0 ? "" : Marshal.PtrToStringAnsi(new IntPtr(output.ToInt64() + descriptor.SerialNumberOffset)).Trim();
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
