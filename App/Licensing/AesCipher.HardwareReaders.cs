using System;
using System.Collections;
using System.Management;

namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetDiskSerial()
        {
            // The flag is set before the query runs, so a failed or empty lookup is never retried;
            // later calls return whatever was cached, including an empty string.
            if (CachedFlag01)
                return (string)CachedText1;

            CachedFlag01 = true;

            try
            {
                string es = string.Empty;

                ManagementClass mc = new ManagementClass(Literals.LiteralTable.GetString(4244));
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Any exception while reading one instance drops only that instance; the outer
                    // catch handles failures of the query itself.
                    try
                    {
                        // Once an instance yields an accepted value the loop breaks, so only the
                        // first acceptable instance in enumeration order counts.
                        if (es == string.Empty)
                        {
                            // Instances lacking the property, or holding null in it, are skipped
                            // without touching es.
                            if (mo.Properties[Literals.LiteralTable.GetString(4278)] == null || mo[Literals.LiteralTable.GetString(4304)] == null)
                                continue;

                            es = mo[Literals.LiteralTable.GetString(4330)].ToString();

                            // Each of the following checks can reject a value already read by
                            // clearing es; a cleared value lets the loop move on to the next
                            // instance.
                            if (es.Length > 0 && es.IndexOf(Literals.LiteralTable.GetString(4356)) >= 0)
                                es = "";

                            if (mo.Properties[Literals.LiteralTable.GetString(4374)] != null
                                && mo[Literals.LiteralTable.GetString(4396)] != null
                                && mo[Literals.LiteralTable.GetString(4418)].ToString().ToUpper().IndexOf(Literals.LiteralTable.GetString(4440)) >= 0)
                                es = "";

                            if (mo.Properties[Literals.LiteralTable.GetString(4462)] != null
                                && mo[Literals.LiteralTable.GetString(4492)] != null
                                && mo[Literals.LiteralTable.GetString(4522)].ToString() == Literals.LiteralTable.GetString(4552))
                                es = "";

                            // This indexer is read without a null check, so a null here throws and
                            // the per-instance catch skips this instance.
                            if (mo[Literals.LiteralTable.GetString(4562)].ToString() == Literals.LiteralTable.GetString(4592))
                                es = "";

                            // An empty string means no instance was accepted, and that empty
                            // string is what gets cached.
                            if (es.Length != 0)
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                CachedText1 = es;

                if (es.Length > 0)
                {
                    // Only the text after the last backslash is kept, so a value with no backslash
                    // is cached unchanged and "a\b\c" becomes "c".
                    string[] s = es.Split('\\');
                    CachedText1 = s[s.Length - 1];
                }
            }
            catch
            {
                // On a query failure the cached value is the empty string, and callers receive
                // that from now on.
                CachedText1 = "";
            }
            return (string)CachedText1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetDiskSerialFallback()
        {
            // Same caching rule as GetDiskSerial: the flag is set before the query, so the first
            // result is final for the life of the process.
            if (CachedFlag02)
                return (string)CachedText2;

            CachedFlag02 = true;

            try
            {
                string es = string.Empty;

                ManagementClass mc = new ManagementClass(Literals.LiteralTable.GetString(4604));
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    try
                    {
                        if (es == string.Empty)
                        {
                            if (mo.Properties[Literals.LiteralTable.GetString(4638)] == null || mo[Literals.LiteralTable.GetString(4664)] == null)
                                continue;

                            es = mo[Literals.LiteralTable.GetString(4690)].ToString();

                            if (es.Length > 0 && es.IndexOf(Literals.LiteralTable.GetString(4716)) >= 0)
                                es = "";

                            // Both rejection tests read the same guarded property pair, so they
                            // run only when that property exists and is non-null.
                            if (mo.Properties[Literals.LiteralTable.GetString(4734)] != null && mo[Literals.LiteralTable.GetString(4764)] != null)
                            {
                                if (mo[Literals.LiteralTable.GetString(4794)].ToString() == Literals.LiteralTable.GetString(4824))
                                    es = "";

                                if (mo[Literals.LiteralTable.GetString(4834)].ToString() == Literals.LiteralTable.GetString(4864))
                                    es = "";
                            }

                            if (es.Length != 0)
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                CachedText2 = es;

                if (es.Length > 0)
                {
                    // Keeps the last backslash-separated segment, as in GetDiskSerial.
                    string[] s = es.Split('\\');
                    CachedText2 = s[s.Length - 1];
                }
            }
            catch
            {
                CachedText2 = "";
            }
            return (string)CachedText2;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetMacAddress()
        {
            if (CachedFlag03)
                return (string)CachedText3;

            // The flag is set before the lookup, so a later call never repeats the search.
            CachedFlag03 = true;

            try
            {
                ArrayList adapters = new ArrayList();

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(Literals.LiteralTable.GetString(4876));
                foreach (ManagementObject mo in searcher.Get())
                {
                    if (mo[Literals.LiteralTable.GetString(4938)] == null || mo[Literals.LiteralTable.GetString(4958)] == null)
                        continue;

                    if (mo[Literals.LiteralTable.GetString(4988)].ToString() == Literals.LiteralTable.GetString(5018))
                        continue;

                    if (mo[Literals.LiteralTable.GetString(5028)].ToString() == Literals.LiteralTable.GetString(5058))
                        continue;

                    bool include = true;
                    if (mo[Literals.LiteralTable.GetString(5070)] != null
                        && mo[Literals.LiteralTable.GetString(5092)].ToString() == Literals.LiteralTable.GetString(5114))
                        include = false;

                    if (!include)
                        continue;

                    if (mo[Literals.LiteralTable.GetString(5148)] != null)
                    {
                        object value = mo[Literals.LiteralTable.GetString(5176)];
                        // A value that is blank or begins with the unit-separator control
                        // character is ignored, and the adapter is then looked up again through
                        // the second query.
                        if (value != null
                            && value.ToString().Trim() != string.Empty
                            && value.ToString()[0] != '\u001f')
                        {
                            // The first adapter with a usable direct value ends the search; the
                            // collected list is used only when none has one.
                            CachedText3 = value.ToString().Trim();
                            return (string)CachedText3;
                        }
                    }

                    // Adapters are tried in the order this query returns them, and the first one
                    // matched in the configuration query wins.
                    adapters.Add(mo[Literals.LiteralTable.GetString(5204)].ToString());
                }

                searcher = new ManagementObjectSearcher(Literals.LiteralTable.GetString(5224));
                ManagementObjectCollection configs = searcher.Get();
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
                        // An unusable address stops searching configurations for this adapter and
                        // moves on to the next adapter.
                        if (address == null
                            || address.ToString() == string.Empty
                            || address.ToString()[0] == '\u001f')
                            break;

                        // The removed separator is stripped from the trimmed address before
                        // caching.
                        CachedText3 = address.ToString().Trim().Replace(Literals.LiteralTable.GetString(5370), "");
                        return (string)CachedText3;
                    }
                }
            }
            catch
            {
                CachedText3 = "";
            }
            // When no adapter yields an address, the empty string is returned.
            return "";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetHardwareFingerprint()
        {
            // The fingerprint is computed once; later calls return the cached string.
            if (CachedFlag04)
                return (string)CachedText4;

            CachedFlag04 = true;

            try
            {
                CachedText4 = GetConfigurationValue();
            }
            catch
            {
                // If GetConfigurationValue throws, a fixed literal is cached and returned in its
                // place, so this method does not throw.
                CachedText4 = Literals.LiteralTable.GetString(5376);
            }
            return (string)CachedText4;
        }
    }
}
