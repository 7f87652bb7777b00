/*
 * Holds the version strings and client names of a family of applications and, for each client
 * name, the minimum server and client versions that go together. The compatibility table is built
 * once, when the class is first used, keyed by the client name constants. The two public lookups
 * upper-case the name they are given before searching, so matching ignores case. A name with no
 * entry yields null rather than an error, while a null name throws.
 */
using System;

class SelbeLorCommonVersion
{
    /// <summary>
    /// These two notices are plain strings; neither the table nor the lookups read them.
    /// </summary>
    public const string Copyright = "Copyright © 2005-2014 Lorvirix ID, All Rights Reserved";
    public const string PriteRo = "Copyright © 2005-2015 Northwind Schools, LLC, All Rights Reserved";

    /// <summary>
    /// The server's own assembly and file versions; nothing in this class compares them with the
    /// minimums below.
    /// </summary>
    public const string SelbeLor_Server_AssemblyVersion = "6.3.10.0";
    public const string SelbeLor_Server_AssemblyFileVersion = "6.3.10.0";
    public const string SelbeLor_Server_ProductName = "SelbeLor Server";

    /// <summary>
    /// Every client name constant is already upper case, which is what lets the upper-cased lookup
    /// key find it.
    /// </summary>
    public const string SelbeLor_ClientName = "SELBELOR";
    public const string SelbeLor_AssemblyVersion = "6.3.10.0";
    public const string SelbeLor_AssemblyFileVersion = "6.3.10.0";
    public const string SelbeLor_ProductName = "SelbeLor";
    public const string LantaBex = "Northwind";

    public const string SelbeLorVisitor_ClientName = "SELBELORVISITOR";
    public const string SelbeLorVisitor_AssemblyVersion = "1.2.1.0";
    public const string SelbeLorVisitor_AssemblyFileVersion = "1.2.1.0";
    public const string SelbeLorVisitor_ProductName = "SelbeLorVisitor";

    public const string SelbeLorKiosk_ClientName = "SELBELOR_KIOSK";
    public const string SelbeLorKiosk_AssemblyVersion = "6.3.3.0";
    public const string SelbeLorKiosk_AssemblyFileVersion = "6.3.3.0";
    public const string SelbeLorKiosk_ProductName = "SelbeLor_Kiosk";

    public const string SelbeLorRFID_ClientName = "SELBELORRFID";
    /// <summary>
    /// Assembly and file versions differ here; only the assembly version feeds the table, as this
    /// client's minimum client version.
    /// </summary>
    public const string SelbeLorRFID_AssemblyVersion = "1.1.0.0";
    public const string SelbeLorRFID_AssemblyFileVersion = "1.2.1.0";
    public const string SelbeLorRFID_ProductName = "SelbeLorRFID";

    public const string SelbeLorAdmin_ClientName = "SELBELOR.ADMIN";
    public const string SelbeLorAdmin_AssemblyVersion = "6.3.10.0";
    public const string SelbeLorAdmin_AssemblyFileVersion = "6.3.10.0";

    public const string SelbeLorMobile_ClientName = "SELBELORMOBILE";
    public const string SelbeLorMobile_AssemblyVersion = "6.3.10.0";
    public const string SelbeLorMobile_AssemblyFileVersion = "6.3.10.0";

    public const string SelbeLorWeb_ClientName = "SELBELORWEB";
    public const string SelbeLorWeb_AssemblyVersion = "2.1.10.0";
    public const string SelbeLorWeb_AssemblyFileVersion = "2.1.10.0";
    public const string SelbeLorWeb_ProductName = "SelbeLor.Web";

    public const string SelbeLorAdminWeb_ClientName = "SELBELOR.ADMIN.WEB";
    public const string SelbeLorAdminWeb_AssemblyVersion = "1.0.10.0";
    public const string SelbeLorAdminWeb_AssemblyFileVersion = "1.0.10.0";
    public const string SelbeLorAdminWeb_ProductName = "SelbeLor.Admin.Web";

    /// <summary>
    /// These two clients have a name but no version constants; the names serve as keys in the
    /// table.
    /// </summary>
    public const string SelbeLorDEM_ClientName = "DATAEXCHANGESCHEDULER";

    public const string SelbeLorClassroom_ClientName = "CLASSROOM";

    // class used for compatibility checks
    private class VersionsCompatibility
    {
        public System.Version MinServerVersion { get; set; }
        public System.Version MinClientVersion { get; set; }
        public VersionsCompatibility(System.Version minServerVersion, System.Version minClientVersion)
        {
            MinServerVersion = minServerVersion;
            MinClientVersion = minClientVersion;
        }
    }

    /// <summary>
    /// A Hashtable, so values come back as object and are cast to VersionsCompatibility on lookup.
    /// </summary>
    private class VersionsCompatibilities : System.Collections.Hashtable
    {
        public VersionsCompatibilities()
        {
            // Add throws on a duplicate key, so each client name may appear once; a clash would
            // fail the static initializer and make every later use of the class throw
            // TypeInitializationException.
            Add(SelbeLorCommonVersion.SelbeLor_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("6.3.9.0")));
            Add(SelbeLorCommonVersion.SelbeLorVisitor_ClientName, new VersionsCompatibility(new System.Version("6.3.3.0"), new System.Version("1.2.0.0")));
            Add(SelbeLorCommonVersion.SelbeLorAdmin_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("6.3.9.0")));
            Add(SelbeLorCommonVersion.SelbeLorDEM_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("6.3.9.0")));
            Add(SelbeLorCommonVersion.SelbeLorMobile_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("6.3.9.0")));
            Add(SelbeLorCommonVersion.SelbeLorWeb_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("2.1.8.0")));
            Add(SelbeLorCommonVersion.SelbeLorAdminWeb_ClientName, new VersionsCompatibility(new System.Version("6.3.9.0"), new System.Version("1.0.8.0")));
            // "0.30" parses as major 0, minor 30, so it compares above 0.4 and below 1.0.
            Add(SelbeLorCommonVersion.SelbeLorClassroom_ClientName, new VersionsCompatibility(new System.Version("6.2.8.0"), new System.Version("0.30")));
            // The minimum client version is tied to the current RFID assembly version constant, so
            // raising that constant raises the minimum with it.
            Add(SelbeLorCommonVersion.SelbeLorRFID_ClientName, new VersionsCompatibility(new System.Version("6.2.14.0"), new System.Version(SelbeLorRFID_AssemblyVersion)));
            Add(SelbeLorCommonVersion.SelbeLorKiosk_ClientName, new VersionsCompatibility(new System.Version("6.3.3.0"), new System.Version("6.3.3.0")));
        }
    }

    /// <summary>
    /// Built once by the static field initializer before either lookup first runs; afterwards it is
    /// only read.
    /// </summary>
    private static VersionsCompatibilities VersionsCompatibilityMap = new VersionsCompatibilities();

    /// <summary>
    /// Returns the minimum client version for the name, case ignored; e.g. "classroom" becomes
    /// CLASSROOM and yields 0.30, while an unknown name returns null, so callers must check for
    /// null before comparing.
    /// </summary>
    public static System.Version GetMinClientVersion(string clientName)
    {
        string clientNameUpper = clientName.ToUpper();

        if (VersionsCompatibilityMap.ContainsKey(clientNameUpper))
        {
            VersionsCompatibility versionCompatibility = VersionsCompatibilityMap[clientNameUpper] as VersionsCompatibility;
            return versionCompatibility.MinClientVersion;
        }
        return null;
    }

    public static System.Version GetMinServerVersion(string clientName)
    {
        string clientNameUpper = clientName.ToUpper();

        if (VersionsCompatibilityMap.ContainsKey(clientNameUpper))
        {
            VersionsCompatibility versionCompatibility = VersionsCompatibilityMap[clientNameUpper] as VersionsCompatibility;
            return versionCompatibility.MinServerVersion;
        }
        return null;
    }
}
