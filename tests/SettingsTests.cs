using System.IO;
using System.Linq;
using LimitChildren;
using Xunit;

namespace LimitChildren.Tests
{
    [Collection("Game")]
    public class SettingsTests
    {
        static string path = typeof(LimitChildrenWorker).Assembly.Location + ".config";

        // Writes LimitChildren.dll.config beside the mod's DLL, where the mod reads its settings.
        internal static void WriteSettings(params string[] keysAndValues)
        {
            string adds = string.Concat(keysAndValues.Select((s, i) => i % 2 == 0 ? "<add key=\"" + s + "\" " : "value=\"" + s + "\" />"));
            File.WriteAllText(path, "<configuration><appSettings>" + adds + "</appSettings></configuration>");
        }

        [Fact]
        public void ReadConfigValue_GivesTheFileValueOrTheDefault()
        {
            EasyConfig config = new EasyConfig();
            WriteSettings("MaxNumberOfKids", "7", "RemoveKids", "");
            Assert.Equal("7", config.ReadConfigValue("MaxNumberOfKids", "4"));
            Assert.Equal("False", config.ReadConfigValue("RemoveKids", "False"));
            Assert.Equal("4", config.ReadConfigValue("Missing", "4"));
            File.WriteAllText(path, "<configuration><appSettings>");
            Assert.Equal("4", config.ReadConfigValue("MaxNumberOfKids", "4"));
        }
    }
}
