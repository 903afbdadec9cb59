/*
 * Reads machine identifiers through WMI (System.Management) for activation and caches each one in
 * a static field guarded by a ready flag. ReadFirstIdentifier and ReadSecondIdentifier follow one
 * pattern: enumerate every instance of a management class, take a property value from the first
 * instance that survives a set of rejecting tests, and keep its last backslash-separated segment.
 * CollectAssociatedIdentifiers runs two searcher queries. It takes a serial straight from a
 * qualifying entry of the first query, and otherwise matches the ids it collected against the
 * second query's results. ReadDriveSerial wraps QueryDriveSerial with a fallback string. Every
 * method swallows exceptions, so callers receive a value rather than an exception, and each flag
 * is raised before its query runs, so a failed read is not retried.
 */
namespace Licensing
{
    using System;
    using System.Collections;
    using System.Management;
    using Resources2;

    internal sealed partial class Activation
    {
        /// <summary>
        /// Returns the cached first identifier and computes it only on the first call. Instances
        /// are enumerated in order, and the first one that still yields a non-empty value after all
        /// rejecting tests wins. A failure outside the per-instance handler leaves an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadFirstIdentifier()
        {
            if (!firstIdentifierReady)
            {
                // The flag is set before the query, so later calls return the stored field even if
                // this attempt throws.
                firstIdentifierReady = true;
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass(StringTable.GetString(3304));
                    ManagementObjectCollection instances = (ManagementObjectCollection) GetManagementInstances(managementClass);
                    // The enumerator is disposed in the finally block below whether the loop
                    // breaks, completes or throws.
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator) GetManagementEnumerator(instances);
                    try
                    {
                        while (MoveNextEntry(enumerator))
                        {
                            ManagementObject current = (ManagementObject) GetCurrentObject(enumerator);
                            try
                            {
                                // Once text holds a value, the remaining instances are skipped.
                                // This matters when an exception is swallowed after text was
                                // assigned: the loop goes on, but this check keeps that value
                                // instead of overwriting it.
                                if (!AreStringsEqual(text, string.Empty))
                                {
                                    continue;
                                }
                                // Instances that lack the named property, or whose value is null,
                                // are passed over without touching text.
                                if (GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3338)) == null
                                    || GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3364))) == null)
                                {
                                    continue;
                                }
                                // The candidate is taken here; the tests that follow can only
                                // clear it, never replace it.
                                text = GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3390))).ToString();
                                // A candidate containing a table substring is rejected; the length
                                // check skips the search when the value is empty.
                                if (GetStringLength(text) > 0 && IndexOfText(text, StringTable.GetString(3416)) >= 0)
                                {
                                    text = "";
                                }
                                // A second property, after NormalizeText, rejects the candidate if
                                // it contains another table substring; && stops at the first
                                // missing piece, so a missing property or null value leaves the
                                // candidate alone.
                                if (GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3434)) != null
                                    && GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3456))) != null
                                    && IndexOfText(NormalizeText(GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3478))).ToString()), StringTable.GetString(3500)) >= 0)
                                {
                                    text = "";
                                }
                                // When this property has a value, two separate equality tests
                                // against table strings can each clear the candidate, so a match
                                // on either one rejects it.
                                if (GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3522)) != null
                                    && GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3552))) != null)
                                {
                                    if (AreStringsEqual(GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3582))).ToString(), StringTable.GetString(3612)))
                                    {
                                        text = "";
                                    }
                                    if (AreStringsEqual(GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3622))).ToString(), StringTable.GetString(3652)))
                                    {
                                        text = "";
                                    }
                                }
                                // A surviving non-empty candidate ends the search; otherwise text
                                // is reset so that the next instance is tried.
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }
                                text = string.Empty;
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            DisposeObject(enumerator);
                        }
                    }
                    if (AreStringsEqual(text, string.Empty))
                    {
                        text = "";
                    }
                    firstIdentifier = text;
                    if (GetStringLength(firstIdentifier) > 0)
                    {
                        // Only the last backslash-separated segment is kept: a value A\B\C becomes
                        // C, and a value with no backslash is kept whole.
                        string[] parts = firstIdentifier.ToString().Split(new char[] { '\\' });
                        firstIdentifier = parts[parts.Length - 1];
                    }
                }
                catch
                {
                    // Any failure while creating or enumerating the class lands here and yields an
                    // empty identifier.
                    firstIdentifier = "";
                }
            }
            return firstIdentifier;
        }

        /// <summary>
        /// Uses the same algorithm as ReadFirstIdentifier against a different management class,
        /// with one fewer rejecting test: there is no normalized-substring check, only the
        /// substring test and the two equality tests.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadSecondIdentifier()
        {
            if (!secondIdentifierReady)
            {
                secondIdentifierReady = true;
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass(StringTable.GetString(3664));
                    ManagementObjectCollection instances = (ManagementObjectCollection) GetManagementInstances(managementClass);
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator) GetManagementEnumerator(instances);
                    try
                    {
                        while (MoveNextEntry(enumerator))
                        {
                            ManagementObject current = (ManagementObject) GetCurrentObject(enumerator);
                            try
                            {
                                // As in ReadFirstIdentifier, this keeps a value that was assigned
                                // before a swallowed exception.
                                if (!AreStringsEqual(text, string.Empty))
                                {
                                    continue;
                                }
                                if (GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3698)) == null
                                    || GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3724))) == null)
                                {
                                    continue;
                                }
                                text = GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3750))).ToString();
                                if (GetStringLength(text) > 0 && IndexOfText(text, StringTable.GetString(3776)) >= 0)
                                {
                                    text = "";
                                }
                                if (GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3794)) != null
                                    && GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3824))) != null)
                                {
                                    if (AreStringsEqual(GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3854))).ToString(), StringTable.GetString(3884)))
                                    {
                                        text = "";
                                    }
                                    if (AreStringsEqual(GetPropertyValue(GetPropertyByName(GetObjectProperties(current), StringTable.GetString(3894))).ToString(), StringTable.GetString(3924)))
                                    {
                                        text = "";
                                    }
                                }
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }
                                text = string.Empty;
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            DisposeObject(enumerator);
                        }
                    }
                    if (AreStringsEqual(text, string.Empty))
                    {
                        text = "";
                    }
                    secondIdentifier = text;
                    if (GetStringLength(secondIdentifier) > 0)
                    {
                        string[] parts = secondIdentifier.ToString().Split(new char[] { '\\' });
                        secondIdentifier = parts[parts.Length - 1];
                    }
                }
                catch
                {
                    // A failure in the query or the enumeration caches an empty identifier.
                    secondIdentifier = "";
                }
            }
            return secondIdentifier;
        }

        /// <summary>
        /// Finds a serial-like identifier in two passes and caches it. Pass one scans the first
        /// query's results and drops entries whose properties match excluded table values. The
        /// first surviving entry with a usable serial is returned at once, and other survivors add
        /// an id to a list. Pass two looks up each listed id in the second query's results.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string CollectAssociatedIdentifiers()
        {
            // Later calls return the field as stored; it is assigned only when a serial is
            // accepted or an exception occurs.
            if (associatedIdentifierReady)
            {
                return associatedIdentifier;
            }
            associatedIdentifierReady = true;
            try
            {
                ArrayList list = new ArrayList();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringTable.GetString(3936));
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator) GetManagementEnumerator(searcher.Get());
                try
                {
                    while (MoveNextEntry(enumerator))
                    {
                        ManagementObject current = (ManagementObject) GetCurrentObject(enumerator);
                        // Both properties must be present, and TextsDiffer must report a
                        // difference from each excluded table value for the entry to go on.
                        if (current[StringTable.GetString(3998)] == null || current[StringTable.GetString(4018)] == null)
                        {
                            continue;
                        }
                        if (!TextsDiffer(current[StringTable.GetString(4048)].ToString(), StringTable.GetString(4078)))
                        {
                            continue;
                        }
                        if (!TextsDiffer(current[StringTable.GetString(4088)].ToString(), StringTable.GetString(4118)))
                        {
                            continue;
                        }
                        // An entry is dropped when the optional property exists and equals the
                        // table value.
                        bool included = true;
                        if (current[StringTable.GetString(4130)] != null
                            && AreStringsEqual(current[StringTable.GetString(4152)].ToString(), StringTable.GetString(4174)))
                        {
                            included = false;
                        }
                        if (!included)
                        {
                            continue;
                        }
                        if (current[StringTable.GetString(4208)] != null)
                        {
                            object serial = current[StringTable.GetString(4236)];
                            // A serial counts only if it is non-null, not blank after TrimText,
                            // and does not begin with the character ToCharacter(31) returns; the
                            // first-character test looks at the untrimmed value.
                            if (serial != null
                                && !AreStringsEqual(TrimText(serial.ToString()), string.Empty)
                                && GetCharAt(serial.ToString(), 0) != ToCharacter(31))
                            {
                                associatedIdentifier = TrimText(serial.ToString());
                                return associatedIdentifier;
                            }
                        }
                        // Survivors without a usable serial are recorded by this property's value
                        // for the second pass; the list keeps enumeration order, so earlier
                        // entries are matched first.
                        list.Add(current[StringTable.GetString(4264)].ToString());
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeObject(enumerator);
                    }
                }
                // The second query runs once, and its collection is enumerated afresh for each
                // listed id.
                searcher = new ManagementObjectSearcher(StringTable.GetString(4284));
                ManagementObjectCollection collection = searcher.Get();
                foreach (string deviceId in list)
                {
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator2 = (ManagementObjectCollection.ManagementObjectEnumerator) GetManagementEnumerator(collection);
                    try
                    {
                        while (MoveNextEntry(enumerator2))
                        {
                            ManagementObject mo = (ManagementObject) GetCurrentObject(enumerator2);
                            if (mo[StringTable.GetString(4354)] == null)
                            {
                                continue;
                            }
                            string name = mo[StringTable.GetString(4364)].ToString();
                            // Only the result whose name equals the listed id is considered.
                            if (!AreStringsEqual(name, deviceId))
                            {
                                continue;
                            }
                            if (mo[StringTable.GetString(4374)] == null)
                            {
                                continue;
                            }
                            object serial = mo[StringTable.GetString(4402)];
                            // A matching result with an unusable serial ends the search for this
                            // id and moves to the next listed id rather than scanning more
                            // results. Unlike pass one, the emptiness test here uses the untrimmed
                            // value.
                            if (serial == null
                                || AreStringsEqual(serial.ToString(), string.Empty)
                                || GetCharAt(serial.ToString(), 0) == ToCharacter(31))
                            {
                                break;
                            }
                            // The accepted serial is trimmed and every occurrence of a table
                            // substring is removed before it is cached.
                            associatedIdentifier = TrimText(serial.ToString()).Replace(StringTable.GetString(4430), "");
                            return associatedIdentifier;
                        }
                    }
                    finally
                    {
                        if (enumerator2 != null)
                        {
                            DisposeObject(enumerator2);
                        }
                    }
                }
            }
            catch
            {
                // Any exception in either pass clears the field and falls through to return an
                // empty string.
                associatedIdentifier = "";
            }
            // When no id matches, an empty string is returned without assigning the field.
            return "";
        }

        /// <summary>
        /// Caches the result of QueryDriveSerial on the first call; if that throws, a fixed table
        /// string is stored instead, so this method returns that fallback rather than an empty
        /// value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadDriveSerial()
        {
            if (!driveSerialReady)
            {
                driveSerialReady = true;
                try
                {
                    driveSerial = QueryDriveSerial();
                }
                catch
                {
                    driveSerial = StringTable.GetString(4436);
                }
            }
            return driveSerial;
        }
    }
}
