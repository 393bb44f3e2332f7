using System.Collections.Generic;
using System.Globalization;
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

        [Theory]
        [InlineData("True", "2", 2)]
        [InlineData("False", "2", 4)]
        [InlineData("True", "-1", 0)]
        public void DailyTick_RemovesTheChildrenBeyondTheCapFromTheEnd(string removeKidsAtTick, string maxKids, int left)
        {
            Hero hero = MainHero(30, 4);
            List<Hero> children = hero.Children.ToList();
            Start("RemoveKids", "True", "MaxNumberOfKids", maxKids);
            WriteSettings("RemoveKids", removeKidsAtTick, "MaxNumberOfKids", maxKids);
            CampaignEvents.AfterDailyTickEvent.Invoke();
            Assert.Equal(children.Take(left), hero.Children);
            Assert.Equal(children.Select((child, i) => i >= left), children.Select(child => child.IsDead));
        }

        // 0 children: 6.5 * 0.02 * 0.5 at 18, also where the culture writes 0,5; 1 child: no
        // multiplier key; 2 children: at the cap.
        [Theory]
        [InlineData(0, 0.065f, "")]
        [InlineData(0, 0.065f, "de-DE")]
        [InlineData(1, 0f, "")]
        [InlineData(2, 0f, "")]
        public void Chance_FollowsAgeMultiplierAndCap(int children, float chance, string culture)
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Hero hero = MainHero(18, children);
            Start("MaxNumberOfKids", "2", "GetDailyChanceOfPregnancy_CurrentKidCount_Multiplier_0", "0.5", "GetDailyChanceOfPregnancy_CurrentKidCount_Multiplier_2", "1");
            Assert.Equal(chance, new DefaultPregnancyModel().GetDailyChanceOfPregnancyForHero(hero), 4);
        }

        [Fact]
        public void Rules_ReachOnlyTheHeroesTheSettingsName()
        {
            // Both at the cap: the main hero gets the rules' 0, the spouse the game's own chance.
            Hero hero = MainHero(30, 2);
            hero.Spouse.Children.AddRange(hero.Children);
            Start("MaxNumberOfKids", "2", "ApplyRulesToALLHeroes", "False", "ApplyRulesToSpouse", "False");
            DefaultPregnancyModel model = new DefaultPregnancyModel();
            Assert.Equal(0f, model.GetDailyChanceOfPregnancyForHero(hero));
            Assert.True(model.GetDailyChanceOfPregnancyForHero(hero.Spouse) > 0f);
        }

        // The game's own check takes 18 to 45; the settings' band here is 17 alone.
        [Theory]
        [InlineData("False", 50f, false)]
        [InlineData("True", 18f, false)]
        [InlineData("True", 17f, true)]
        public void AgeCheck_IsTheGamesOrTheSettingsBand(string overrideAgeCriteria, float age, bool suitable)
        {
            Hero hero = MainHero(age, 0);
            Start("OverrideAgeCriteria", overrideAgeCriteria, "OverrideAgeCriteria_MinAge", "17", "OverrideAgeCriteria_MaxAge", "17", "GetDailyChanceOfPregnancy_CurrentKidCount_Multiplier_0", "1");
            Assert.Equal(suitable, new DefaultPregnancyModel().GetDailyChanceOfPregnancyForHero(hero) != 0f);
        }
    }
}
