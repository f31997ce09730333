/*
 * Covers rules that sit between the tag and the view: retrying an automatic upload, parameters
 * that follow an edited one through links, setting wide identifiers from text, and picking the
 * product description that matches a driver's software version.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Parameters;
using driver_config_common.src.DriverInterfaces.NFC;
using Elvotra;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        private class FailsTwice : ISingleAutoUploader
        {
            public int Attempts;
            public UploadVerifyResult Last = UploadVerifyResult.Success;

            public UploadVerifyResult NFCAutomaticUpload(IElvotraTag tag, Action<long> uploadStarted, Action verifyStarted)
            {
                // Attempts one and two report a verify failure; from the third on, the configured
                // Last result is returned.
                return ++Attempts < 3 ? UploadVerifyResult.FailureVerify : Last;
            }
        }

        [Fact]
        public void FailedUploadsAreRetriedUpToThreeAttempts()
        {
            var inner = new FailsTwice();
            Assert.Equal(UploadVerifyResult.Success, new RetryingSingleAutoUploader(inner).NFCAutomaticUpload(null, null, null));
            // Success on the third attempt stops the retries at three.
            Assert.Equal(3, inner.Attempts);

            var failing = new FailsTwice { Last = UploadVerifyResult.FailureUpload };
            Assert.Equal(UploadVerifyResult.FailureUpload, new RetryingSingleAutoUploader(failing).NFCAutomaticUpload(null, null, null));
            // When the third attempt also fails, retrying stops there and that failure is passed
            // on.
            Assert.Equal(3, failing.Attempts);
        }

        [Fact]
        public void LinkedParametersFollowAnEditedOne()
        {
            var links = JsonConvert.DeserializeObject<ParameterLinks>(
                "{\"boolean\": [{\"positive\": [\"onA\", \"onB\"]}], \"sumInteger\": {\"sourceId1\": \"ch1\", \"sourceId2\": \"ch2\", \"idTotal\": \"total\"}}");
            var config = new InstanceConfig(new Dictionary<string, object> { ["ch1"] = 300, ["ch2"] = 200, ["onA"] = false, ["onB"] = false });

            var changed = config.SetValueWithVariableModRecursive(new ParameterLinkParser(links), "ch1", 350);
            Assert.Equal(350, config.GetValue("ch1", true));
            // The sum link recomputes total as 350 + 200 = 550, stored unsigned, and only ch1 and
            // total are reported as changed.
            Assert.Equal(550u, config.GetValue("total", true));
            Assert.Equal(new[] { "ch1", "total" }, changed.Keys.OrderBy(k => k));

            config.SetValueWithVariableModRecursive(new ParameterLinkParser(links), "onB", true);
            // onA and onB share a positive boolean group, so setting onB true turns onA true as
            // well.
            Assert.True(config.GetBoolValue("onA", true));
        }

        [Fact]
        public void IdentifiersBeyondThirtyTwoBitsAreSetFromText()
        {
            var config = new InstanceConfig();
            // The GTIN needs more than 32 bits, so it is given as text and read back as a long.
            config.SetValue("oemGtin", "4012345000016");
            Assert.Equal(4012345000016L, config.GetValue("oemGtin", true));
        }

        [Fact]
        public void ProductDescriptionIsTheHighestVersionNotAboveTheDrivers()
        {
            var versions = new List<ProductDescription>
            {
                new ProductDescription { Name = "1.2", SoftwareVersion = "1.2.0" },
                new ProductDescription { Name = "2.0", SoftwareVersion = "2.0.0" },
                new ProductDescription { Name = "3.1", SoftwareVersion = "3.1.0" },
            };
            var provider = new ProductDescriptionProvider(new Dictionary<string, List<ProductDescription>> { ["42"] = versions }, null);

            // Version 2.5 takes 2.0, the highest version not above it; 3.1.7 still takes 3.1
            // because 3.1.0 is not above it.
            Assert.Equal("2.0", provider.GetDeviceInfo(42, new DriverSoftwareVersion(2, 5, null)).Name);
            Assert.Equal("3.1", provider.GetDeviceInfo(42, new DriverSoftwareVersion(3, 1, 7)).Name);
            // Every description is above 1.0, and device 43 has none, so both give null.
            Assert.Null(provider.GetDeviceInfo(42, new DriverSoftwareVersion(1, 0, null)));
            Assert.Null(provider.GetDeviceInfo(43, null));
            Assert.False(new DriverCompatibilityChecker(provider, 42, new DriverSoftwareVersion(2, 5, null)).IsCompatible(42, new DriverSoftwareVersion(3, 2, null)));
        }
    }
}
