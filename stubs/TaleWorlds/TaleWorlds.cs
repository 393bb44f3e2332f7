// A plain stand-in for the game's TaleWorlds assemblies, which can't be had here. It is not the
// game: it holds what the LimitChildren mod calls and the little that playing the game's part needs.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public GameType GameType { get; set; }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarter)
        {
        }

        public virtual void BeginGameStart(Game game)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        // Starts a campaign as the game does: OnGameStart of each submodule, then RegisterEvents of
        // each behaviour that they added. A new campaign has a daily tick of its own.
        public static void Start(params MBSubModuleBase[] subModules)
        {
            CampaignEvents.AfterDailyTickEvent = new CampaignEvent();
            Game game = new Game { GameType = new Campaign() };
            CampaignGameStarter starter = new CampaignGameStarter();
            foreach (MBSubModuleBase subModule in subModules)
                subModule.OnGameStart(game, starter);
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
                behavior.RegisterEvents();
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase behavior)
        {
            Behaviors.Add(behavior);
        }
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignEvent
    {
        List<Action> listeners = new List<Action>();

        public void AddNonSerializedListener(object owner, Action action)
        {
            listeners.Add(action);
        }

        // The game raises the daily tick once each day.
        public void Invoke()
        {
            foreach (Action action in listeners)
                action();
        }
    }

    public static class CampaignEvents
    {
        public static CampaignEvent AfterDailyTickEvent = new CampaignEvent();
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }
        public string Name { get; set; }
        public float Age { get; set; }
        public bool IsFertile { get; set; }
        public bool IsDead { get; set; }
        public Hero Spouse { get; set; }
        public Clan Clan { get; set; }
        public List<Hero> Children { get; } = new List<Hero>();
        public List<Hero> ExSpouses { get; } = new List<Hero>();
        public CharacterObject CharacterObject { get; } = new CharacterObject();
    }

    public class Clan
    {
        public Hero Leader { get; set; }
    }

    public class CharacterObject
    {
    }

    public class PerkObject
    {
    }

    public static class DefaultPerks
    {
        public static class Medicine
        {
            public static PerkObject PerfectHealth = new PerkObject();
        }
    }

    public struct ExplainedNumber
    {
        public ExplainedNumber(float baseNumber)
        {
            ResultNumber = baseNumber;
        }

        public float ResultNumber { get; }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class KillCharacterAction
    {
        // Marks the hero dead; the notification is one line on the console. The parent's list of
        // children is left as it is.
        public static void ApplyByRemove(Hero victim, bool showNotification)
        {
            victim.IsDead = true;
            if (showNotification)
                Console.WriteLine(victim.Name + " has been removed.");
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    public class DefaultPregnancyModel
    {
        // The game's own calculation: a chance that falls with age.
        public virtual float GetDailyChanceOfPregnancyForHero(Hero hero)
        {
            if (hero.Spouse == null || !hero.IsFertile || !IsHeroAgeSuitableForPregnancy(hero))
                return 0f;
            return (46f - hero.Age) * 0.01f;
        }

        bool IsHeroAgeSuitableForPregnancy(Hero hero)
        {
            return hero.Age >= 18f && hero.Age <= 45f;
        }
    }
}

namespace Helpers
{
    public static class PerkHelper
    {
        // The stand-in's characters have no perks, so the number is left as it is.
        public static void AddPerkBonusForCharacter(PerkObject perk, CharacterObject character, ref ExplainedNumber number)
        {
        }
    }
}
