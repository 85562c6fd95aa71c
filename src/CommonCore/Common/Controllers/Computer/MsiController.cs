/*
 * Finds the Windows Installer product codes registered under an upgrade code by reading HKLM's
 * UpgradeCodes key. It converts between a normal GUID and the packed 32-character form that this
 * key uses for its subkey and value names. GetProductCodesFromUpgradeCode encodes the upgrade code
 * with EncodeGuid to build the subkey path. It then turns every value name under that subkey back
 * into a Guid with DecodeGuid, so the two conversions must stay inverse to each other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class MsiController
    {
        public List<Guid> GetProductCodesFromUpgradeCode(Guid upgradeCode, IBaseRegistry registry)
        {
            List<Guid> productCodes = new List<Guid>();

            // The subkey name uses the packed form, not the usual hyphenated GUID text.
            string encodedUpgradeCode = EncodeGuid(upgradeCode);
            const string UPGRADE_CODES_SUBKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\";
            string subkey = $@"{UPGRADE_CODES_SUBKEY}{encodedUpgradeCode}";

            using (RegistryKey? key = registry.GetRegistryKey(RegistryHive.LocalMachine, subkey))
            {
                // A missing key yields an empty list rather than an error.
                if (key != null)
                {
                    string[] valueNames = key.GetValueNames();
                    foreach (string valueName in valueNames)
                    {
                        // A value name that is not 32 characters long makes DecodeGuid throw,
                        // which aborts the whole lookup after the key is disposed.
                        productCodes.Add(DecodeGuid(valueName));
                    }
                }
            }

            return productCodes;
        }

        public static string EncodeGuid(Guid guid)
        {
            string guidString = guid.ToString();
            // The default ToString format gives five hyphen-separated groups of 8, 4, 4, 4 and 12
            // hex digits. The first three groups and the last two are treated differently below.
            string[] guidStringSplit = guidString.Split('-');
            StringBuilder encodedGuid = new StringBuilder();

            encodedGuid.Append(CrossSolutionCommon.Reverse(guidStringSplit[0]));
            encodedGuid.Append(CrossSolutionCommon.Reverse(guidStringSplit[1]));
            encodedGuid.Append(CrossSolutionCommon.Reverse(guidStringSplit[2]));
            encodedGuid.Append(CrossSolutionCommon.PairwiseReverse(guidStringSplit[3]));
            encodedGuid.Append(CrossSolutionCommon.PairwiseReverse(guidStringSplit[4]));

            return encodedGuid.ToString();
        }

        public static Guid DecodeGuid(string encodedGuid)
        {
            if (encodedGuid.Length != 32)
            {
                throw new Exception();
            }

            // Splits at 8, 4 and 4 characters, then 4 and the remaining 12, matching the group
            // sizes that EncodeGuid works on.
            string p1 = encodedGuid.Substring(0, 8);
            string p2 = encodedGuid.Substring(8, 4);
            string p3 = encodedGuid.Substring(12, 4);
            string p4 = encodedGuid.Substring(16, 4);
            string p5 = encodedGuid.Substring(20);

            StringBuilder guid = new StringBuilder();

            guid.Append(CrossSolutionCommon.Reverse(p1));
            guid.Append(CrossSolutionCommon.Reverse(p2));
            guid.Append(CrossSolutionCommon.Reverse(p3));
            guid.Append(CrossSolutionCommon.PairwiseReverse(p4));
            guid.Append(CrossSolutionCommon.PairwiseReverse(p5));

            // The joined 32 characters are parsed without hyphens, and non-hex content throws
            // here.
            return new Guid(guid.ToString());
        }
    }
}
