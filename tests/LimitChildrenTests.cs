using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using Xunit;

namespace LimitChildren
{
    // The settings file, Hero.MainHero, the daily tick and the Harmony patch are shared by the
    // whole process, so the tests run one at a time.
    [Collection("Game")]
    public class LimitChildrenTests
    {
        static string path = typeof(LimitChildrenWorker).Assembly.Location + ".config";

        // Writes LimitChildren.dll.config beside the mod's DLL, where the mod reads its settings.
        static void WriteSettings(params string[] keysAndValues)
        {
            string adds = string.Concat(keysAndValues.Select((s, i) => i % 2 == 0 ? "<add key=\"" + s + "\" " : "value=\"" + s + "\" />"));
            File.WriteAllText(path, "<configuration><appSettings>" + adds + "</appSettings></configuration>");
        }

        // Starts a campaign with the mod, as the game does, on the given settings.
        static void Start(params string[] keysAndValues)
        {
            WriteSettings(keysAndValues);
            Campaign.Start(new LimitChildren());
        }

        // The main hero, leader of a clan, fertile and married.
        static Hero MainHero(float age, int children)
        {
            Clan clan = new Clan();
            Hero hero = new Hero { Age = age, IsFertile = true, Clan = clan };
            hero.Spouse = new Hero { Age = age, IsFertile = true, Clan = clan, Spouse = hero };
            for (int i = 0; i < children; i++)
                hero.Children.Add(new Hero());
            return Hero.MainHero = clan.Leader = hero;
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

        [Fact]
        public void Start_AppliesThePatch()
        {
            // The stand-in's own calculation gives a hero of 30 more than 0.
            Hero hero = MainHero(30, 4);
            Start("MaxNumberOfKids", "4");
            Assert.Equal(0f, new DefaultPregnancyModel().GetDailyChanceOfPregnancyForHero(hero));
        }
    }
}
