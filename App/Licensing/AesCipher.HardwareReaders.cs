/*
 * Reads hardware identifiers through System.Management queries: two disk serial readers, a network
 * adapter address reader and a wrapper around GetDeviceSerial. Each method caches its result in a
 * pair of static fields shared with the rest of the partial class: a read flag and a value. The
 * flag is set before any query runs, so a query that fails or finds nothing is not retried for the
 * life of the process. Class names, property names and compared values all come from
 * Literals.LiteralTable by numeric key. Exceptions are swallowed: one from a single instance skips
 * that instance, and one from the whole query leaves an empty result.
 */
using System;
using System.Collections;
using System.Management;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        /// <summary>
        /// Returns the first instance's serial that passes every rejection check, reduced to its
        /// last backslash-separated segment, and caches it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadDiskSerial()
        {
            if (diskSerialRead)
                return diskSerial;

            // The flag is set outside the try, so a query that throws still counts as done, and
            // later calls return the empty string cached by the outer catch.
            diskSerialRead = true;

            try
            {
                string serial = string.Empty;

                // An exception while creating the class or enumerating its instances goes to the
                // outer catch, not the inner one.
                ManagementClass managementClass = new ManagementClass(Literals.LiteralTable.GetString(4244));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject instance in instances)
                {
                    // An exception here ends work on this instance only. If it is thrown after
                    // serial was assigned, for example by the unguarded check further down, serial
                    // stays non-empty and that value is kept.
                    try
                    {
                        // Once serial holds a value that survived an exception, this guard skips
                        // every later instance, so that value becomes the result.
                        if (serial == string.Empty)
                        {
                            // Instances lacking the property, or holding null in it, are skipped
                            // without touching serial.
                            if (instance.Properties[Literals.LiteralTable.GetString(4278)] == null || instance[Literals.LiteralTable.GetString(4304)] == null)
                                continue;

                            serial = instance[Literals.LiteralTable.GetString(4330)].ToString();

                            // Each of the following checks can reject a value already read by
                            // clearing serial; a cleared value lets the loop move on to the next
                            // instance.
                            if (serial.Length > 0 && serial.IndexOf(Literals.LiteralTable.GetString(4356)) >= 0)
                                serial = "";

                            if (instance.Properties[Literals.LiteralTable.GetString(4374)] != null
                                && instance[Literals.LiteralTable.GetString(4396)] != null
                                && instance[Literals.LiteralTable.GetString(4418)].ToString().ToUpper().IndexOf(Literals.LiteralTable.GetString(4440)) >= 0)
                                serial = "";

                            if (instance.Properties[Literals.LiteralTable.GetString(4462)] != null
                                && instance[Literals.LiteralTable.GetString(4492)] != null
                                && instance[Literals.LiteralTable.GetString(4522)].ToString() == Literals.LiteralTable.GetString(4552))
                                serial = "";

                            // Unlike the checks above, this one does not test for presence first.
                            // An absent or null property throws, and the inner catch handles it as
                            // described above.
                            if (instance[Literals.LiteralTable.GetString(4562)].ToString() == Literals.LiteralTable.GetString(4592))
                                serial = "";

                            // The first accepted value ends the search, so the enumeration order
                            // of GetInstances decides which instance wins.
                            if (serial.Length != 0)
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                diskSerial = serial;

                // Splitting keeps the last segment. For example, "A\B\C" gives parts {"A","B","C"}
                // and keeps "C". A value without a backslash is kept whole, and a trailing
                // backslash leaves "".
                if (serial.Length > 0)
                {
                    string[] parts = serial.Split('\\');
                    diskSerial = parts[parts.Length - 1];
                }
            }
            catch
            {
                diskSerial = "";
            }
            return diskSerial;
        }

        /// <summary>
        /// Has the same structure as ReadDiskSerial but reads its own class, keys and cache fields.
        /// It has no upper-case containment check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadDiskSerialFallback()
        {
            // Same caching rule as ReadDiskSerial: the flag is set before the query, so the first
            // result is final for the life of the process.
            if (diskSerialFallbackRead)
                return diskSerialFallback;

            diskSerialFallbackRead = true;

            try
            {
                string serial = string.Empty;

                ManagementClass managementClass = new ManagementClass(Literals.LiteralTable.GetString(4604));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject instance in instances)
                {
                    try
                    {
                        if (serial == string.Empty)
                        {
                            if (instance.Properties[Literals.LiteralTable.GetString(4638)] == null || instance[Literals.LiteralTable.GetString(4664)] == null)
                                continue;

                            serial = instance[Literals.LiteralTable.GetString(4690)].ToString();

                            if (serial.Length > 0 && serial.IndexOf(Literals.LiteralTable.GetString(4716)) >= 0)
                                serial = "";

                            // Both equality checks depend on this presence test. When the property
                            // is absent, neither check runs and any non-empty serial is accepted.
                            if (instance.Properties[Literals.LiteralTable.GetString(4734)] != null && instance[Literals.LiteralTable.GetString(4764)] != null)
                            {
                                if (instance[Literals.LiteralTable.GetString(4794)].ToString() == Literals.LiteralTable.GetString(4824))
                                    serial = "";

                                if (instance[Literals.LiteralTable.GetString(4834)].ToString() == Literals.LiteralTable.GetString(4864))
                                    serial = "";
                            }

                            if (serial.Length != 0)
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                diskSerialFallback = serial;

                if (serial.Length > 0)
                {
                    // Keeps the last backslash-separated segment, as in ReadDiskSerial.
                    string[] parts = serial.Split('\\');
                    diskSerialFallback = parts[parts.Length - 1];
                }
            }
            catch
            {
                diskSerialFallback = "";
            }
            return diskSerialFallback;
        }

        /// <summary>
        /// Works in two passes. The first returns the address of the first adapter that passes the
        /// filters and has a usable value. Otherwise it records the identifying value of each
        /// qualifying adapter, and the second pass looks these up in another query's results.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadMacAddress()
        {
            if (macAddressRead)
                return macAddress;

            macAddressRead = true;

            try
            {
                ArrayList adapters = new ArrayList();

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(Literals.LiteralTable.GetString(4876));
                foreach (ManagementObject adapter in searcher.Get())
                {
                    // Both properties must be present, because the comparisons below call ToString
                    // on them.
                    if (adapter[Literals.LiteralTable.GetString(4938)] == null || adapter[Literals.LiteralTable.GetString(4958)] == null)
                        continue;

                    if (adapter[Literals.LiteralTable.GetString(4988)].ToString() == Literals.LiteralTable.GetString(5018))
                        continue;

                    if (adapter[Literals.LiteralTable.GetString(5028)].ToString() == Literals.LiteralTable.GetString(5058))
                        continue;

                    // Unlike the two filters above, this one tolerates a missing property and then
                    // leaves the adapter included.
                    bool include = true;
                    if (adapter[Literals.LiteralTable.GetString(5070)] != null
                        && adapter[Literals.LiteralTable.GetString(5092)].ToString() == Literals.LiteralTable.GetString(5114))
                        include = false;

                    if (!include)
                        continue;

                    if (adapter[Literals.LiteralTable.GetString(5148)] != null)
                    {
                        object value = adapter[Literals.LiteralTable.GetString(5176)];
                        // Rejects null, blank or whitespace-only values and values whose first
                        // character is U+001F. The accepted value is trimmed, cached and returned
                        // at once, which skips the second pass.
                        if (value != null
                            && value.ToString().Trim() != string.Empty
                            && value.ToString()[0] != '\u001f')
                        {
                            macAddress = value.ToString().Trim();
                            return macAddress;
                        }
                    }

                    // Adapters that pass the filters but lack a usable address are queued in
                    // discovery order for the second pass.
                    adapters.Add(adapter[Literals.LiteralTable.GetString(5204)].ToString());
                }

                searcher = new ManagementObjectSearcher(Literals.LiteralTable.GetString(5224));
                ManagementObjectCollection configs = searcher.Get();
                // The saved names are tried in order against every configuration. The first
                // configuration that matches and has a usable address decides the result.
                foreach (string adapterName in adapters)
                {
                    foreach (ManagementObject config in configs)
                    {
                        if (config[Literals.LiteralTable.GetString(5294)] == null)
                            continue;

                        if (config[Literals.LiteralTable.GetString(5304)].ToString() != adapterName)
                            continue;

                        if (config[Literals.LiteralTable.GetString(5314)] == null)
                            continue;

                        object address = config[Literals.LiteralTable.GetString(5342)];
                        // A matching configuration with an unusable address breaks the inner loop,
                        // so the search moves to the next saved name instead of scanning further
                        // configurations.
                        if (address == null
                            || address.ToString() == string.Empty
                            || address.ToString()[0] == '\u001f')
                            break;

                        // Every occurrence of the table string is removed from the trimmed address
                        // before it is cached and returned.
                        macAddress = address.ToString().Trim().Replace(Literals.LiteralTable.GetString(5370), "");
                        return macAddress;
                    }
                }
            }
            catch
            {
                // Only this exception path writes the empty string to the cache.
                macAddress = "";
            }
            // When no adapter yields an address, this call returns the empty string but nothing
            // is cached, so later calls return null.
            return "";
        }

        /// <summary>
        /// Calls GetDeviceSerial at most once and caches whatever it returns, including null or an
        /// empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadHardwareFingerprint()
        {
            if (hardwareFingerprintRead)
                return hardwareFingerprint;

            hardwareFingerprintRead = true;

            try
            {
                hardwareFingerprint = GetDeviceSerial();
            }
            catch
            {
                // If GetDeviceSerial throws, a fixed literal is cached and returned in its
                // place, so this method does not throw.
                hardwareFingerprint = Literals.LiteralTable.GetString(5376);
            }
            return hardwareFingerprint;
        }
    }
}
