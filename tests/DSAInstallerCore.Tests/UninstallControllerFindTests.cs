/*
 * Checks how UninstallController finds installed DSA products in the registry. Bundles are found
 * by the DSA upgrade code, MSI products by display name, and orphaned and dependent entries
 * separately. It also checks packed product codes, and that an empty registry yields empty lists.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace DSAInstallerCore.Tests
{
    [Collection(COLLECTION)]
    public class UninstallControllerFindTests : WindowsStandInTest
    {
        private const string PRODUCTS_KEY = @"SOFTWARE\Classes\Installer\Products\";
        private const string BUNDLE = "{11111111-2222-3333-4444-555555555555}";
        private const string MSI_PRODUCT = "{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}";

        private readonly UninstallController _controller = new UninstallController();

        [Fact]
        public void FindsTheBundles_ByTheirUpgradeCodeAndByTheUpgradeCodesProducts()
        {
            // This bundle lists the DSA upgrade code and carries a cache path and a version, so it
            // is the one expected below.
            Seed(UNINSTALL_KEY + BUNDLE, "BundleUpgradeCode", new[] { DSA_UPGRADE_CODE }, RegistryValueKind.MultiString);
            Seed(UNINSTALL_KEY + BUNDLE, "BundleCachePath", "/cache/bundle1.exe");
            Seed(UNINSTALL_KEY + BUNDLE, "BundleVersion", "1.0");
            // A bundle with a different upgrade code must be passed over.
            Seed(UNINSTALL_KEY + "{99999999-2222-3333-4444-555555555555}", "BundleUpgradeCode", new[] { "{00000000-0000-0000-0000-000000000001}" }, RegistryValueKind.MultiString);
            var product = new Guid("{33333333-2222-3333-4444-555555555555}");
            // The key name is the packed DSA upgrade code used in MsiControllerTests, and the
            // value name is the product's packed GUID.
            Seed(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\bd4b022e5ea82e9409aefb747d8e310d", MsiController.EncodeGuid(product), "");
            Seed(UNINSTALL_KEY + product.ToString("B"), "BundleCachePath", "/cache/bundle3.exe");
            Seed(UNINSTALL_KEY + product.ToString("B"), "BundleVersion", "3.0");

            // The two out lists line up by index with the returned bundle codes.
            Assert.Equal(new[] { BUNDLE }, _controller.GetDsaProductCodesViaUpgradeCodeSearch(out var bundleCachePaths, out var bundleVersions));
            Assert.Equal(new[] { "/cache/bundle1.exe" }, bundleCachePaths);
            Assert.Equal(new[] { "1.0" }, bundleVersions);

            // The product is found from its packed value name under the upgrade code key and is
            // returned as a Guid.
            var productCodes = _controller.GetProductCodesFromUpgradeCode();
            Assert.Equal(new[] { product }, productCodes);
            // The cache paths and versions are then read from the uninstall entry named by the
            // braced product code.
            Assert.Equal(new[] { "/cache/bundle3.exe" }, _controller.GetInstallerCachePaths(productCodes, out var versions));
            Assert.Equal(new[] { "3.0" }, versions);
        }

        [Fact]
        public void FindsTheMsiProducts_ByDisplayName_AndTheOrphanedAndDependentOnes()
        {
            Seed(UNINSTALL_KEY + MSI_PRODUCT, "DisplayName", DSA_DISPLAY_NAME);
            Seed(UNINSTALL_KEY + MSI_PRODUCT, "DisplayVersion", "4.0");
            // A different display name keeps this entry out of the result.
            Seed(UNINSTALL_KEY + "{BBBBBBBB-BBBB-CCCC-DDDD-EEEEEEEEEEEE}", "DisplayName", "Another product");
            var orphaned = new Guid("{CCCCCCCC-1234-5678-9ABC-DEF012345678}");
            // This product exists only under Installer\Products, as a packed key with a
            // ProductName, and it is returned as an unpacked braced GUID.
            Seed(PRODUCTS_KEY + MsiController.EncodeGuid(orphaned), "ProductName", "Intel Driver && Support Assistant");
            const string DEPENDENT = "{DDDDDDDD-1234-5678-9ABC-DEF012345678}";
            // This product has only a Dependencies key with a display name and a version; its code
            // and version are both returned.
            Seed(@"SOFTWARE\Classes\Installer\Dependencies\" + DEPENDENT, "DisplayName", ". . .");
            Seed(@"SOFTWARE\Classes\Installer\Dependencies\" + DEPENDENT, "Version", "0.9");

            Assert.Equal(new[] { MSI_PRODUCT }, _controller.SearchForProductCodesByDisplayName(out var versions));
            Assert.Equal(new[] { "4.0" }, versions);
            Assert.Equal(new[] { orphaned.ToString("B") }, _controller.SearchForOrphanedProductCodes());
            Assert.Equal(new[] { DEPENDENT }, _controller.SearchForOrphanedDependentProductCodes(out var dependentVersions));
            Assert.Equal(new[] { "0.9" }, dependentVersions);
        }

        [Fact]
        public void GetEncodedProductCodes_PacksTheProductCodes_AndFindsThoseOfTheirSourceListAndPackageName()
        {
            const string BY_SOURCE_LIST = "0123456789abcdef0123456789abcdef";
            const string BY_PACKAGE_NAME = "fedcba9876543210fedcba9876543210";
            // The Net source list holds a Package Cache path containing MSI_PRODUCT, which ties
            // this packed key to that product.
            Seed(PRODUCTS_KEY + BY_SOURCE_LIST + @"\SourceList\Net", "1", $@"C:\ProgramData\Package Cache\{MSI_PRODUCT}v4.0\");
            // The PackageName in this key's source list names the DSA installer package.
            Seed(PRODUCTS_KEY + BY_PACKAGE_NAME + @"\SourceList", "PackageName", "Intel Driver and Support Assistant Installer.msi");

            // The expected order is the packed form of the given code, then the key found by
            // source list, then the one found by package name. The text that is not a product code
            // adds nothing.
            Assert.Equal(new[] { MsiController.EncodeGuid(new Guid(MSI_PRODUCT)), BY_SOURCE_LIST, BY_PACKAGE_NAME },
                _controller.GetEncodedProductCodes(new List<string> { MSI_PRODUCT, "not a product code" }));
        }

        [Fact]
        public void FindsNothing_InAnEmptyRegistry()
        {
            // Every search returns an empty list rather than null when nothing is registered.
            Assert.Empty(_controller.GetDsaProductCodesViaUpgradeCodeSearch(out var bundleCachePaths, out _));
            Assert.Empty(bundleCachePaths);
            Assert.Empty(_controller.GetProductCodesFromUpgradeCode());
            Assert.Empty(_controller.SearchForProductCodesByDisplayName(out _));
            Assert.Empty(_controller.SearchForOrphanedProductCodes());
            Assert.Empty(_controller.SearchForOrphanedDependentProductCodes(out _));
            Assert.Empty(_controller.GetEncodedProductCodes(new List<string>()));
        }
    }
}
