/*
 * Loads the submodule that SubModule.xml beside the executable names, builds a married, fertile
 * main hero with children and an ex-spouse, starts a campaign with it, prints each hero's daily
 * pregnancy chance, then raises one daily tick and prints the children left. The campaign must
 * start before the queries and tick, since starting runs the submodule's OnGameStart and registers
 * its behaviours.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.MountAndBlade;

namespace LimitChildren.Example
{
    // Plays the game's part: loads the submodule that SubModule.xml names, starts a campaign with
    // it, asks the pregnancy chances and raises one daily tick. Usage: [age] [children]
    public class Program
    {
        public static void Main(string[] args)
        {
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
            MBSubModuleBase mod = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value));

            Clan clan = new Clan();
            // The age is parsed in the current culture; with no arguments it is 30.
            Hero main = new Hero { Name = "Main hero", Age = args.Length > 0 ? float.Parse(args[0]) : 30, IsFertile = true, Clan = clan };
            Hero.MainHero = clan.Leader = main;
            main.Spouse = new Hero { Name = "Spouse", Age = 28, IsFertile = true, Clan = clan, Spouse = main };
            // The ex-spouse is married to someone else, not the main hero.
            Hero ex = new Hero { Name = "Ex-spouse", Age = 35, IsFertile = true, Clan = clan, Spouse = new Hero { Name = "New spouse" } };
            main.ExSpouses.Add(ex);
            int children = args.Length > 1 ? int.Parse(args[1]) : 6;
            for (int i = 1; i <= children; i++)
                main.Children.Add(new Hero { Name = "Child " + i });

            // Start replaces the daily tick event, so listeners added before it are dropped.
            Campaign.Start(mod);
            foreach (Hero hero in new Hero[] { main, main.Spouse, ex })
                Console.WriteLine(hero.Name + ": daily chance of pregnancy " + new DefaultPregnancyModel().GetDailyChanceOfPregnancyForHero(hero));
            CampaignEvents.AfterDailyTickEvent.Invoke();
            // The count reflects whatever the tick's listeners removed from the list.
            Console.WriteLine("Children left: " + main.Children.Count);
        }
    }
}
