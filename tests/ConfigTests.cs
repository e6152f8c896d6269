using Avantage;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        [Fact]
        public void WrittenConfigReadsBackAndUnparsableFileGivesDefaults()
        {
            // A new random folder means no file left from an earlier run is read back.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Config written = new Config("7", "user", "pwd");
            written.SERVER_PORT = 4000;
            written.PROGRESSION_URL = "http://127.0.0.1:8765";
            AvantageClient.WriteConfiguration(written, folder);

            Config read = Config.ReadFromXMLFile(folder);
            Assert.Equal(new object[] { "7", "user", "pwd", 4000, "http://127.0.0.1:8765", folder },
                new object[] { read.NO_CIE, read.USERNAME, read.PASSWORD, read.SERVER_PORT, read.PROGRESSION_URL, read.configPath });

            // A file that does not parse as XML gives the defaults instead of an exception.
            File.WriteAllText(Path.Combine(folder, Config.CONFIG_FILE_NAME), "not xml");
            Config defaults = Config.ReadFromXMLFile(folder);
            Assert.Equal("127.0.0.1", defaults.SERVER_HOSTNAME);
            Assert.Equal(2131, defaults.SERVER_PORT);
            Assert.Null(defaults.PROGRESSION_URL);
        }
    }
}
