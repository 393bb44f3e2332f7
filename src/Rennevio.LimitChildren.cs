/*
 * Limits how many children heroes have in a campaign, using appSettings from a .config file beside
 * the mod's assembly. When a campaign starts, the submodule adds a daily behaviour and applies the
 * Harmony patches in this assembly. The daily behaviour trims the main hero's children to a
 * configured maximum. The pregnancy patch replaces the game's daily pregnancy chance for the
 * heroes chosen by the ApplyRules settings. Each setting is read from disk again on every call, so
 * the types share no state in memory.
 */
using HarmonyLib;
using System;
using System.Configuration;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace LimitChildren
{
    public class EasyConfig
    {
        /// <summary>
        /// A key that is absent and a key with an empty value both give string.Empty, so callers
        /// cannot tell them apart.
        /// </summary>
        string GetAppSetting(System.Configuration.Configuration config, string key)
        {
            KeyValueConfigurationElement element = config.AppSettings.Settings[key];
            if (element != null)
            {
                string value = element.Value;
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns defaultvalue when the configuration cannot be opened or the key is missing or
        /// empty.
        /// </summary>
        public string ReadConfigValue(String key, String defaultvalue)
        {
            System.Configuration.Configuration _config = null;
            String _ret = defaultvalue;
            string location = this.GetType().Assembly.Location;
            try
            {
                // OpenExeConfiguration with a path loads that path plus ".config", so settings
                // must sit in a file named after the mod's DLL. A load failure is swallowed and
                // leaves _config null.
                _config = ConfigurationManager.OpenExeConfiguration(location);
            }
            catch (Exception)
            {
            }
            if (_config != null)
            {
                string _value = GetAppSetting(_config, key);
                if (!string.IsNullOrEmpty(_value))
                    _ret = _value;
            }
            return _ret;
        }

    }

    public class LimitChildren : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarter)
        {
            if (game.GameType is Campaign)
            {
                // The cast is valid only because Campaign games are started with a
                // CampaignGameStarter.
                CampaignGameStarter campaignStarter = (CampaignGameStarter)gameStarter;
                campaignStarter.AddBehavior(new LimitChildrenWorker());
                // PatchAll with no arguments applies every [HarmonyPatch] class in this assembly,
                // here the pregnancy override.
                Harmony _harmony = new Harmony("Alvalio.LimitChildren.LimitChildren");
                _harmony.PatchAll();

            }

            this.BeginGameStart(game);
        }



    }

    public class LimitChildrenWorker : CampaignBehaviorBase
    {
        /// <summary>
        /// Nothing is written to save files, since all state comes from the config file.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public override void RegisterEvents()
        {
            EasyConfig config = new EasyConfig();
            string _enableKidRemover = config.ReadConfigValue("RemoveKids", "False");
            // The comparison ignores case. The listener is added only if RemoveKids is already
            // true when events register, so turning it on mid-session has no effect until the next
            // start.
            if (_enableKidRemover.ToUpper() == "TRUE")
            {
                CampaignEvents.AfterDailyTickEvent.AddNonSerializedListener(this, () => { limitKids(); });
            }


        }

        /// <summary>
        /// RemoveKids is checked again here, so turning it off while the listener is registered
        /// stops removals.
        /// </summary>
        public void limitKids()
        {
            EasyConfig config = new EasyConfig();
            string _enableKidRemover = config.ReadConfigValue("RemoveKids", "False");
            string _showRemoveKidsMessage = "";
            if (_enableKidRemover.ToUpper() == "TRUE")
            {
                int _maxKids = int.Parse(config.ReadConfigValue("MaxNumberOfKids", "4"));
                // Removes the youngest-listed children from the end of the list. With a max of 4
                // and 6 children, the last two go. The Count > 0 test ends the loop at zero if the
                // max is negative.
                while (Hero.MainHero.Children.Count > _maxKids && Hero.MainHero.Children.Count > 0)
                {
                    Hero _childToKill = Hero.MainHero.Children[Hero.MainHero.Children.Count - 1];
                    _showRemoveKidsMessage = config.ReadConfigValue("Show_RemoveKids_Message", "True");

                    // The child is taken out of the list before the kill action, so each pass
                    // shrinks Count and the loop ends.
                    Hero.MainHero.Children.RemoveAt(Hero.MainHero.Children.Count - 1);
                    KillCharacterAction.ApplyByRemove(_childToKill, _showRemoveKidsMessage.ToUpper() == "TRUE");
                }
            }
        }


    }

    [HarmonyPatch(typeof(DefaultPregnancyModel), "GetDailyChanceOfPregnancyForHero")]
    public class GetDailyChanceOfPregnancyForHero_Override
    {
        /// <summary>
        /// Harmony runs this before the original method. Returning true lets the original compute
        /// the chance, and returning false keeps __result as set here.
        /// </summary>
        public static bool Prefix(DefaultPregnancyModel __instance, ref float __result, Hero hero)
        {
            EasyConfig config = new EasyConfig();
            string _applyRulesToMainHero = config.ReadConfigValue("ApplyRulesToMainHero", "True").ToUpper();
            string _applyRulesToSpouse = config.ReadConfigValue("ApplyRulesToSpouse", "True").ToUpper();
            string _applyRulesToExSpouses = config.ReadConfigValue("ApplyRulesToExSpouses", "True").ToUpper();
            string _applyRulesToAllHeroes = config.ReadConfigValue("ApplyRulesToALLHeroes", "True").ToUpper();

            // ApplyRulesToALLHeroes, when true, brings the main hero, spouse and ex-spouses under
            // the rules too.
            if (hero == Hero.MainHero)
            {
                if (_applyRulesToMainHero != "TRUE" && _applyRulesToAllHeroes != "TRUE")
                    return true;
            }
            else if (hero == Hero.MainHero.Spouse)
            {
                if (_applyRulesToSpouse != "TRUE" && _applyRulesToAllHeroes != "TRUE")
                    return true;
            }
            else if (Hero.MainHero.ExSpouses.Contains(hero))
            {
                if (_applyRulesToExSpouses != "TRUE" && _applyRulesToAllHeroes != "TRUE")
                    return true;
            }
            else
            {
                if (_applyRulesToAllHeroes != "TRUE")
                    return true;
            }


            // if here - we need to validate rules
            int _maxKids = int.Parse(config.ReadConfigValue("MaxNumberOfKids", "4"));
            // A hero already at the cap gets a chance of zero.
            if (hero.Children.Count >= _maxKids)
            {
                __result = 0f;
                return false;
            }
            string _overrideAgeCriteria = config.ReadConfigValue("OverrideAgeCriteria", "False");
            bool _isHeroAgeSuitableForPregnancy = false;
            // Only "false" in any case uses the game's own age check. Any other value, such as
            // "no", uses the configured age band.
            if (_overrideAgeCriteria.ToLower() == "false")
            {
                // Calls the model's non-public age check through reflection.
                var methodInfo = __instance.GetType().GetMethod("IsHeroAgeSuitableForPregnancy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var res = methodInfo.Invoke(__instance, new object[] { hero });
                bool.TryParse(res.ToString(), out _isHeroAgeSuitableForPregnancy);
            }
            else
            {
                // Generally Overriden
                // Determine if our Age falls in the approprite Age Band
                int _defaultOverrideAgeCriteria_MinAge = 18;
                int _defaultOverrideAgeCriteria_MaxAge = 45;
                // A value that fails to parse sets the bound to 0, not to the default.
                int.TryParse(config.ReadConfigValue("OverrideAgeCriteria_MinAge", _defaultOverrideAgeCriteria_MinAge.ToString()), out _defaultOverrideAgeCriteria_MinAge);
                int.TryParse(config.ReadConfigValue("OverrideAgeCriteria_MaxAge", _defaultOverrideAgeCriteria_MaxAge.ToString()), out _defaultOverrideAgeCriteria_MaxAge);
                _isHeroAgeSuitableForPregnancy = (hero.Age >= _defaultOverrideAgeCriteria_MinAge && hero.Age <= _defaultOverrideAgeCriteria_MaxAge);
            }
            float _res = 0f;
            if (hero.Spouse != null && hero.IsFertile && _isHeroAgeSuitableForPregnancy)
            {
                ExplainedNumber _perkMultiplier = new ExplainedNumber(1f);
                Helpers.PerkHelper.AddPerkBonusForCharacter(DefaultPerks.Medicine.PerfectHealth, hero.Clan.Leader.CharacterObject, ref _perkMultiplier);
                // At age 28 with no perk bonus: (6.5 - 10 × 0.23) × 0.02 = 0.084.
                _res = (float)((6.5 - (hero.Age - 18.0) * 0.23f) * 0.02f) * _perkMultiplier.ResultNumber;
            }

            // The key ends with the current child count, for example "_Multiplier_2". A missing
            // key gives a multiplier of 0, so pregnancy stays off for that count.
            string _kidMultiplier = config.ReadConfigValue("GetDailyChanceOfPregnancy_CurrentKidCount_Multiplier_" + hero.Children.Count.ToString(), "0");
            float _multiplier = float.Parse(_kidMultiplier, System.Globalization.CultureInfo.InvariantCulture);
            _res = _res * _multiplier;
            __result = _res;
            return false;

        }
    }
}
