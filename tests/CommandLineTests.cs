using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;
using ZalviRel;

namespace Tests
{
    public class CommandLineTests
    {
        private static int[] TagData(string tagFile)
        {
            return JObject.Parse(File.ReadAllText(tagFile))["data"].Select(t => (int)t).ToArray();
        }

        [Fact]
        public void SingleUploadWritesTheConfigurationIntoAnStTag()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.StTag);

                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(TestEnvironment.Sample(TestEnvironment.StConfiguration)));

                // 700 mA, little-endian at the output current address of the shipped map.
                var data = TagData(tag);
                Assert.Equal(new[] { 700 & 0xFF, 700 >> 8 }, data.Skip(200).Take(2));
            }
        }

        [Fact]
        public void SingleUploadWritesTheConfigurationIntoAnNlmTag()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.NlmTag);

                Assert.Equal(ProgramReturnCodes.SUCCESS, env.RunCommandLine(TestEnvironment.Sample(TestEnvironment.NlmConfiguration)));

                // 300 mA between 100 mA at duty cycle 1000 and 500 mA at 5000 is duty cycle 3000.
                Assert.Equal(new[] { 3000 >> 8, 3000 & 0xFF }, TagData(tag).Skip(2).Take(2));
            }
        }
    }
}
