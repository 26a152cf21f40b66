/*
 * Reads installation details from the 32-bit registry view under HKEY_LOCAL_MACHINE (Wow6432Node)
 * and derives the entity type that DataHelper appends as AccountType for address-book exports. The
 * version-info reader reads four values, parses two of them as enums, and fetches the product
 * code; any failure comes back as an out exception with a null result. Entity combines these
 * steps, prints the details, and maps the product code to an entity, falling back on the app ID
 * when the code is UNKNOWN.
 */
using Microsoft.Win32;
using System;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Enum.TryParse accepts either a member name such as STD or its number. A failed parse
        /// also sets the out exception, which the calling version-info reader rethrows, so the
        /// parsed value is then discarded.
        /// </summary>
        private static PELVAVIOVersionInfo.ProductCodeType GetProductCode(out Exception exception)
        {
            exception = null;
            PELVAVIOVersionInfo.ProductCodeType productCode = PELVAVIOVersionInfo.ProductCodeType.UNKNOWN;

            try
            {
                string mcKey = "HKEY_LOCAL_MACHINE\\software\\wow6432Node\\PELVAVIO\\Management Console";
                string productCodeValue = "ProductCode";

                // Registry.GetValue returns the "" default when the value is missing but null when
                // the key itself is missing, in which case ToString throws into the catch.
                string resultPC = Registry.GetValue(mcKey, productCodeValue, "").ToString();

                if (!PELVAVIOVersionInfo.ProductCodeType.TryParse(resultPC, out productCode))
                {
                    exception = new Exception(string.Format("Unable to convert Product Code: {0}", resultPC));
                }

                return productCode;
            }
            catch (Exception ex)
            {
                exception = ex;
                return productCode;
            }
        }

        /// <summary>
        /// Prints the fields in yellow and then writes the "Exporting AddressBook..." text without
        /// a newline, so Program's "Done!" finishes that line.
        /// </summary>
        public static void PrintVersionInfo(PELVAVIOVersionInfo info)
        {
            if(info != null)
            {
                UIMessages.WriteWarningMessage("PELVAVIO Registry Data:");
                UIMessages.WriteWarningMessage(string.Format("AppID: {0}", info.AppID.ToString()));
                UIMessages.WriteWarningMessage(string.Format("App: {0}", info.Application.ToString()));
                UIMessages.WriteWarningMessage(string.Format("Patch: {0}", info.Patch));
                UIMessages.WriteWarningMessage(string.Format("Version: {0}", info.Version));
                UIMessages.WriteWarningMessage(string.Format("Product Code: {0}", info.ProductCode.ToString()));
                Console.WriteLine("");
                Console.Write("Exporting AddressBook...");
            }
           
        }

        /// <summary>
        /// AppID and Application must parse with Enum.Parse, so an empty or unexpected registry
        /// value throws and yields a null result together with the exception.
        /// </summary>
        public static PELVAVIOVersionInfo GetPELVAVIOVersionInfo(out Exception exception)
        {
            exception = null;

            PELVAVIOVersionInfo info = null;

            try
            {
                string versionKey = "HKEY_LOCAL_MACHINE\\software\\wow6432Node\\PELVAVIO\\Management Console\\VersionInfo";

                string resultApp = Registry.GetValue(versionKey, "AppID", "").ToString();
                string resultAppName = Registry.GetValue(versionKey, "Application", "").ToString();
                string resultPatch = Registry.GetValue(versionKey, "Patch", "").ToString();
                string resultVersion = Registry.GetValue(versionKey, "StrVersion", "").ToString();

                PELVAVIOVersionInfo.AppIDType appIDType = (PELVAVIOVersionInfo.AppIDType)Enum.Parse(typeof(PELVAVIOVersionInfo.AppIDType), resultApp);
                PELVAVIOVersionInfo.ApplicationType applicationType = (PELVAVIOVersionInfo.ApplicationType)Enum.Parse(typeof(PELVAVIOVersionInfo.ApplicationType), resultAppName);
                PELVAVIOVersionInfo.ProductCodeType productCodeType = GetProductCode(out exception);

                // GetProductCode reports problems through this same out parameter; rethrowing
                // sends the error through the catch, so info stays null.
                if(exception != null)
                {
                    throw exception;
                }

                info = new PELVAVIOVersionInfo(appIDType, applicationType, resultPatch, resultVersion, productCodeType);

                return info;
            }
            catch (Exception ex)
            {
                exception = ex;
                return info;
            }
        }

        
    }

    public class PELVAVIOVersionInfo
    {
        public enum ApplicationType { ExpressManager, ExpressManagerUK }

        public enum AppIDType { ISolutions, ISolutionsID, ISolutionsDE, ISolutionsUK }

        public enum EntityType { PELVAVIOExpressInternationalGL, TNTUKNationalGL, Unknown };

        /// <summary>
        /// The Description attributes only give display text; Entity's switch compares the enum
        /// values, so ITL and DEU fall through to Unknown.
        /// </summary>
        public enum ProductCodeType
        {
            [System.ComponentModel.Description("PELVAVIOExpressInternationalGL")]
            STD = 0,
            [System.ComponentModel.Description("TNTUKNationalGL")]
            D2K = 1,
            [System.ComponentModel.Description("PELVAVIOItalianNational-Not Supported")]
            [Obsolete]
            ITL = 2,
            [System.ComponentModel.Description("PELVAVIOGermanyGL-Not Supported")]
            [Obsolete]
            DEU = 3,
            [System.ComponentModel.Description("Unknown")]
            UNKNOWN = 4
        }

        public PELVAVIOVersionInfo(PELVAVIOVersionInfo.AppIDType appID,
                                    PELVAVIOVersionInfo.ApplicationType application,
                                    string patch,
                                    string version,
                                    PELVAVIOVersionInfo.ProductCodeType productCode)
        {
            this.AppID = appID;
            this.Application = application;
            this.Patch = patch;
            this.Version = version;
            this.ProductCode = productCode;
        }

        public AppIDType AppID { get; set; }
        public ApplicationType Application { get; set; }
        public string Patch { get; set; }
        public string Version { get; set; }
        public ProductCodeType ProductCode { get; set; }

        /// <summary>
        /// Every read goes back to the registry and prints the version block. On a registry error
        /// the message is printed in red and Unknown is returned. STD maps to the first listed
        /// entity type and D2K to the second; UNKNOWN falls back on AppID. Example: ProductCode
        /// "UNKNOWN" with AppID ISolutionsUK gives the second entity type, while an empty
        /// ProductCode fails to parse, so the error is printed and Unknown is returned.
        /// </summary>
        public static EntityType Entity
        {         
            get
            {
                Exception exception = null;
                PELVAVIOVersionInfo info = RegistryHelper.GetPELVAVIOVersionInfo(out exception);
                
                if(exception != null)
                {
                    Console.WriteLine("");
                    UIMessages.WriteErrorMessage(exception.Message);
                    return EntityType.Unknown;
                }

                System.Console.WriteLine("");
                RegistryHelper.PrintVersionInfo(info);

                switch (info.ProductCode)
                {
                    case ProductCodeType.STD:
                        return EntityType.PELVAVIOExpressInternationalGL;
                    case ProductCodeType.D2K:
                        return EntityType.TNTUKNationalGL;
                    case ProductCodeType.UNKNOWN:
                        
                        if (info.AppID == AppIDType.ISolutions)
                        {
                            return EntityType.PELVAVIOExpressInternationalGL;
                        }
                        if (info.AppID == AppIDType.ISolutionsUK)
                        {
                            return EntityType.TNTUKNationalGL;
                        }
                        break;
                }
                return EntityType.Unknown;
            }
        }
    }
}
