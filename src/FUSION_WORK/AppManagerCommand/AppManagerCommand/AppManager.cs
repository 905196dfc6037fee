/*
 * Adds an APPMANAGER command to AutoCAD that starts AppManager.exe from the folder holding this
 * plugin assembly, passing it the host product name, the UI culture's LCID and the AutoCAD
 * major.minor version. The product name comes from the registry "ProductID" value: its third and
 * fourth characters are looked up in the gProducts table, and the result is cached in mProductName
 * behind the bInitialized flag, so the registry is read at most once per session. If the
 * executable is missing or fails to start, nothing is reported.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace Autodesk.AutoCADApps.AppManagerPlugin
{
    /// <summary>
    /// AutoCAD calls Initialize on load and Terminate on unload, and both are empty here. All state
    /// is static and is shared by every command invocation.
    /// </summary>
    public class Commands : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        /// <summary>
        /// One row of the product table. Code is the two-character ID taken from ProductID, and
        /// abbreviatedName is the suffix appended to "AutoCAD". The shown code never reads
        /// descriptiveName.
        /// </summary>
        internal class ProductName
        {
            public string code;
            public string abbreviatedName;
            public string descriptiveName;
            public ProductName(string c, string aName, string dName) { this.code = c; this.abbreviatedName = aName; this.descriptiveName = dName; }
        } // ProductName

        /// <summary>
        /// Set to true before the registry is read, so every later call returns the cached
        /// mProductName without touching the registry again.
        /// </summary>
        static bool bInitialized = false;
        /// <summary>
        /// This is the loop bound in platformName and equals the 24 entries of gProducts. A larger
        /// value would index past the end of the array.
        /// </summary>
        const short gProductCount = 24;
        /// <summary>
        /// The codes are unique, so entry order does not affect the lookup. Entries with a null
        /// abbreviatedName ("12", "18", "28") are skipped by the lookup and behave as unmatched
        /// codes.
        /// </summary>
        static ProductName[] gProducts = new ProductName[] { new ProductName("00", "Civil3D", "AutoCAD Civil 3D"),
                                                             new ProductName("01", "AutoCAD", "AutoCAD"),
                                                             new ProductName("0A", "AOEM", "AutoCAD OEM"),
                                                             new ProductName("02", "Map", "AutoCAD Map"), 
                                                             new ProductName("03", "AIS", "Inventor Series (AIS)"),
                                                             new ProductName("04", "ADT", "AutoCAD Architecture"),
                                                             new ProductName("05", "ACADM", "AutoCAD Mechanica"),
                                                             new ProductName("06", "MEP", "AutoCAD MEP"),
                                                             new ProductName("07", "ACADE", "AutoCAD Electrica"),
                                                             new ProductName("08", "LDT", "AutoCAD Land Desktop"),
                                                             new ProductName("09", "ACLT", "AutoCAD LT"),
                                                             new ProductName("12", null, "ADT for Raster Design"),
                                                             new ProductName("13", "AIP", "Inventor Professional (AIP)"),
                                                             new ProductName("14", "AIPRS", "Inventor Professional for Routed Systems (AIPRS)"),
                                                             new ProductName("15", "AIPSIM", "Inventor Professional for Simulation (AIPSIM)"),
                                                             new ProductName("16", "PNID", "AutoCAD P & ID - 2D"),
                                                             new ProductName("17", "Plant3D", "AutoCAD Plant 3D"),
                                                             new ProductName("18", null, "Civil 3D Land Desktop Companion"),
                                                             new ProductName("22", "AUD", "AutoCAD Utility Design"),
                                                             new ProductName("23", "Topobase", "Autodesk Topobase Client"),
                                                             new ProductName("24", "Civi", "AutoCAD Civi"),
                                                             new ProductName("28", null, "DWG TrueView"),
                                                             new ProductName("29", "ECSCAD", "AutoCAD ECSCAD"),
                                                             new ProductName("30", "ASD", "AutoCAD Structural Detailing")
                                                            }; // gProducts

        /// <summary>
        /// Cached result of platformName. It keeps "AutoCAD" until the first lookup replaces it.
        /// </summary>
        static String mProductName = "AutoCAD";

        /// <summary>
        /// Resolved against the directory of the executing assembly, not the current working
        /// directory.
        /// </summary>
        const string mAppName = "AppManager.exe";

        /// <summary>
        /// A modal command in the ADSK_PLUGINS group. For example, culture en-US, ProductID code
        /// "02" and version 24.1 give the arguments "AutoCAD Map /L 1033 /V 24.1".
        /// </summary>
        [CommandMethod("ADSK_PLUGINS", "APPMANAGER", CommandFlags.Modal)]
        public static void AppManagerCommand()
        {
            // 1) get current locale identifier
            string langCode = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString();

            // build product code so we can send the product the UI will select a default based on
            string prodCode = platformName();

            // 2) get AutoCAD version
            string verNum = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major.ToString() + "." +
                         Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Minor.ToString();

            // All three values are passed as strings, and the LCID is the numeric culture
            // identifier rather than a culture name.
            StartAppManager(langCode, prodCode, verNum);   // launch external AppManager exe file

        } // AppManagerCommand

        public void Initialize()
        {
            // do nothing
        }


        /// <summary>
        /// Worked cases: code "02" matches "Map" and gives "AutoCAD Map". Code "01" matches
        /// "AutoCAD", which equals the default, so the result is plain "AutoCAD". Code "12" matches
        /// nothing, so abbreviatedName stays null and the concatenation yields "AutoCAD " with a
        /// trailing space.
        /// </summary>
        static string platformName()
        {
            string defaultName = "AutoCAD";
            string abbreviatedName = null;

            if (false == bInitialized)
            {
                bInitialized = true;

                // This is the product's root key under HKEY_LOCAL_MACHINE, and it is opened
                // read-only.
                string keyName = HostApplicationServices.Current.MachineRegistryProductRootKey;
                string idString = null;

                // Open the key.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName, false))
                {
                    // Read a value.
                    idString = (string)key.GetValue("ProductID");
                } // using

                // If the "ProductID" was not defined, return the default platform name.
                if (string.IsNullOrEmpty(idString))
                {
                    // A missing or empty ProductID is cached as plain "AutoCAD", so the registry
                    // is not retried.
                    mProductName = defaultName;
                    return defaultName;
                }
                else
                {
                    // The two characters after the first two of the "ProductID" identify the
                    // product. These will be one of these values
                    // {00,01,02,03,04,05,06,07,08,09,0A,12,13,14,15,16,17,18,22,23,24,28,29,30}.

                    // Next, we want to lookup a one-to-one mapping of these codes to product names.

                    string productCode = idString.Substring(2, 2);

                    // A linear scan in which the first entry whose code matches and whose
                    // abbreviation is non-null wins.
                    for (short i = 0; i < gProductCount; i++)
                    {
                        if (null != gProducts[i].abbreviatedName &&
                            productCode.Equals(gProducts[i].code))
                        {
                            abbreviatedName = gProducts[i].abbreviatedName;
                            break;
                        }
                    }

                    // Form a string of the form "AutoCAD XXXXX", or just "AutoCAD"
                    // for a "naked" AutoCAD.

                    if (defaultName.Equals(abbreviatedName))
                    {
                        // Avoids producing "AutoCAD AutoCAD" for the base product.
                        mProductName = defaultName;
                    }
                    else
                    {
                        mProductName = defaultName + " " + abbreviatedName;
                    }

                } // if (string.IsNullOrEmpty(idString)) 

            } // if (false == bInitialized)

            // Reached on every call after the first, and also on the first call once a code has
            // been matched.
            return mProductName;

        } // platformName

        /// <summary>
        /// Builds the full path, checks that the file exists, then starts the process without
        /// waiting for it. The arguments are concatenated unquoted, so a product name containing a
        /// space reaches the executable as separate tokens.
        /// </summary>
        static void StartAppManager(string langCode, string prodCode, string verNum)
        {
            
            // Any exception from path resolution or process start is discarded, so the command
            // simply ends with no message.
            try
            {
                // Get current path and add the app name

                string strAppFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), mAppName);

                // check app is really there
                if (File.Exists(strAppFullPath))
                {
                    // 2) set up process objects for AppManager.exe
                    Process p = new Process();

                    // The process is started with default StartInfo settings apart from the file
                    // name and the arguments.
                    p.StartInfo.FileName = strAppFullPath;

                    // pass product, language and version in one argument string
                    p.StartInfo.Arguments = prodCode + " /L " + langCode + " /V " + verNum;

                    // 3) Run external process - AppManager.exe
                    p.Start();
                } // if (File.Exists(strAppFullPath))
            }
            catch
            {
            } // try

        } // StartAppManager



        /// <summary>
        /// The started AppManager process is never tracked, so it is not closed when the plugin
        /// unloads.
        /// </summary>
        public void Terminate()
        {
            // do nothing
        }
    }
}
