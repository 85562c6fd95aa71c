/*
 * Checks that GUID packing and unpacking are inverses on the DSA upgrade code.
 */
using System;
using Intel.DSA.CommonCore.Controllers.Computer;

namespace DSAInstallerCore.Tests
{
    public class MsiControllerTests
    {
        private const string DSA_UPGRADE_CODE = "{e220b4db-8ae5-49e2-90ea-bf47d7e813d0}";
        /// <summary>
        /// The packed form reverses the first three groups and swaps each character pair of the
        /// rest: e220b4db becomes bd4b022e, and 90ea becomes 09ae.
        /// </summary>
        private const string PACKED_DSA_UPGRADE_CODE = "bd4b022e5ea82e9409aefb747d8e310d";

        [Fact]
        public void EncodeGuid_PacksTheUpgradeCode_AndDecodeGuidUnpacksIt()
        {
            Assert.Equal(PACKED_DSA_UPGRADE_CODE, MsiController.EncodeGuid(new Guid(DSA_UPGRADE_CODE)));
            Assert.Equal(new Guid(DSA_UPGRADE_CODE), MsiController.DecodeGuid(PACKED_DSA_UPGRADE_CODE));
        }

        [Fact]
        public void DecodeGuid_RefusesAStringOfTheWrongLength()
        {
            Assert.Throws<Exception>(() => MsiController.DecodeGuid(PACKED_DSA_UPGRADE_CODE + "0"));
        }
    }
}
