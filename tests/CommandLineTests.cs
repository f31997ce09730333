/*
 * Runs the command line end to end inside a TestEnvironment and checks both return codes and the
 * bytes written. Tags there are files created by AddTag and read back with TagData.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZalviRel;

namespace Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void SingleUploadWritesTheConfigurationIntoAnStTag()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.StTag);

                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(TestEnvironment.Sample(TestEnvironment.StConfiguration)));

                // 700 mA, little-endian at the output current address of the shipped map.
                var data = TestEnvironment.TagData(tag);
                // 700 is 0x02BC, so bytes 200 and 201 must be 188 and 2.
                Assert.Equal(new[] { 700 & 0xFF, 700 >> 8 }, data.Skip(200).Take(2));
            }
        }

        [Fact]
        public void SingleUploadWritesTheConfigurationIntoAnNlmTag()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.NlmTag);

                // This tag holds the duty cycle big-endian at bytes 2 and 3: 3000 is 0x0BB8,
                // giving 11 and 184.
                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(TestEnvironment.Sample(TestEnvironment.NlmConfiguration)));

                // 300 mA between 100 mA at duty cycle 1000 and 500 mA at 5000 is duty cycle 3000.
                Assert.Equal(new[] { 3000 >> 8, 3000 & 0xFF }, TestEnvironment.TagData(tag).Skip(2).Take(2));

                // Below IMin the same line goes on: 50 mA is duty cycle 500.
                string below = env.WriteFile("nlm_50mA.json", File.ReadAllText(TestEnvironment.Sample(TestEnvironment.NlmConfiguration)).Replace("300", "50"));
                // Replace changes every "300" in the sample text, so the sample must contain that
                // digit run only in the current value.
                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(below));
                // 500 is 0x01F4, so the bytes become 1 and 244, with the same line carried on
                // below IMin.
                Assert.Equal(new[] { 500 >> 8, 500 & 0xFF }, TestEnvironment.TagData(tag).Skip(2).Take(2));
            }
        }

        [Fact]
        public void SecondUploadOfTheSameConfigurationIsRecognisedAsAlreadyProgrammed()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.StTag);
                string configuration = TestEnvironment.Sample(TestEnvironment.StConfiguration);
                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(configuration));
                // A second run that rewrote the tag would move this time forward; the 20 ms pause
                // keeps such a rewrite from landing on the same timestamp.
                var written = File.GetLastWriteTimeUtc(tag);
                System.Threading.Thread.Sleep(20);

                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(configuration));
                Assert.Equal(written, File.GetLastWriteTimeUtc(tag));
            }
        }

        [Fact]
        public void FailuresEndWithTheirReturnCodes()
        {
            using (var env = new TestEnvironment())
            {
                string configuration = TestEnvironment.Sample(TestEnvironment.StConfiguration);
                // No tag exists yet, so these three file errors must be detected before the bus is
                // looked at. Changing the GTIN to one absent from the descriptions gives
                // DEVICE_NOT_COMPATIBLE.
                Assert.Equal(ProgramReturnCodes.ERROR_FILE_NOT_FOUND, env.RunCommandLine(Path.Combine(env.Root, "missing.json")));
                Assert.Equal(ProgramReturnCodes.ERROR_ILLEGAL_CONFIGURATION_FILE, env.RunCommandLine(env.WriteFile("broken.json", "{ not json")));
                Assert.Equal(ProgramReturnCodes.ERROR_DEVICE_NOT_COMPATIBLE,
                    env.RunCommandLine(env.WriteFile("unknown.json", File.ReadAllText(configuration).Replace("4012345000016", "4012345999999"))));

                Assert.Equal(ProgramReturnCodes.ERROR_DALI_BUS_EMPTY, env.RunCommandLine(configuration));

                env.AddTag(TestEnvironment.StTag);
                env.AddTag(TestEnvironment.StTag, "second.json");
                // Two tag files act as two gears answering at once.
                Assert.Equal(ProgramReturnCodes.ERROR_MULTIPLE_RESPONSE, env.RunCommandLine(configuration));
            }
        }

        [Fact]
        public void DriverOfAnotherProductIsNotCompatible()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.NlmTag);
                var before = File.ReadAllText(tag);

                Assert.Equal(ProgramReturnCodes.ERROR_DEVICE_NOT_COMPATIBLE, env.RunCommandLine(TestEnvironment.Sample(TestEnvironment.StConfiguration)));
                // The rejected upload must leave the other product's tag untouched.
                Assert.Equal(before, File.ReadAllText(tag));
            }
        }
    }
}
