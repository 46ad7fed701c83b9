// Plays the game's part: loads the module, enters a raided village, chooses options, passes time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace RebuildLootedVillages.Example
{
    public static class Program
    {
        /// <summary>
        /// Builds the world the module expects and then starts it. It gives the main hero a party
        /// holding the given grain and hardwood, and creates a raided village at prosperity 200
        /// with one notable per relation value. The hero, party and current settlement are set
        /// before Campaign.Start, so they already exist when the module's start hooks and
        /// session-launched listeners run.
        /// </summary>
        public static Campaign Setup(int grain, int hardwood, params int[] relations)
        {
            Hero.MainHero = new Hero();
            PartyBase.MainParty = new PartyBase();
            foreach ((string id, int count) in new[] { ("grain", grain), ("hardwood", hardwood) })
            {
                ItemObject item = new ItemObject(id);
                // Registering each item lets Count find it by id later; the stub's lookup indexes
                // a dictionary, so an unregistered id throws.
                MBObjectManager.Instance.RegisterObject(item);
                PartyBase.MainParty.ItemRoster.AddToCounts(item, count, false);
            }

            Settlement village = new Settlement { Name = "Oakvale", IsVillage = true, IsRaided = true, Prosperity = 200f };
            foreach (int relation in relations)
            {
                Hero notable = new Hero();
                village.Notables.Add(notable);
                Hero.MainHero.SetPersonalRelation(notable, relation);
            }

            Settlement.CurrentSettlement = village;
            // Only the first SubModule element is used: its DLLName value is the assembly file
            // beside the executable, and its SubModuleClassType value is the full type name,
            // created through its parameterless constructor.
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
            Campaign campaign = Campaign.Start((MBSubModuleBase)Activator.CreateInstance(assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value)));
            // The run starts in the raided-village menu that the stub campaign registered, where
            // the module's option should appear.
            GameMenu.SwitchToMenu("village_looted");
            return campaign;
        }

        /// <summary>
        /// A registered item that the party does not hold counts as 0.
        /// </summary>
        public static int Count(string itemId) => PartyBase.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>(itemId));

        public static void Main(string[] args)
        {
            // Needs at least two integer arguments: "60 55 90 -10" gives 60 grain, 55 hardwood and
            // two notables with relations 90 and -10.
            if (args.Length < 2 || !args.All(arg => int.TryParse(arg, out _)))
            {
                Console.WriteLine("Usage: dotnet run --project example -- GRAIN HARDWOOD [RELATION...]");
                return;
            }

            int[] numbers = args.Select(int.Parse).ToArray();
            Campaign campaign = Setup(numbers[0], numbers[1], numbers.Skip(2).ToArray());
            Settlement village = Settlement.CurrentSettlement;
            while (true)
            {
                GameMenu menu = campaign.CurrentMenu;
                // Wait menus also print their progress, so a progress of 0.25 prints " 25%".
                Console.WriteLine(menu.Text + (menu.IsWaitingAllowed ? $" {menu.Progress * 100:0}%" : ""));
                Console.WriteLine($"{village.Name}: {(village.IsRaided ? "raided" : "normal")}, prosperity {village.Prosperity}; "
                    + $"grain {Count("grain")}, hardwood {Count("hardwood")}; relations " + string.Join(", ", village.Notables.Select(notable => CharacterRelationManager.GetHeroRelation(Hero.MainHero, notable))));
                // Options are fetched again on every pass because ShownOptions re-runs each
                // option's condition against the current state.
                List<GameMenuOption> options = campaign.ShownOptions();
                for (int i = 0; i < options.Count; i++)
                {
                    Console.WriteLine($"{i + 1}. {options[i].Text}" + (options[i].Tooltip == null ? "" : $" ({options[i].Tooltip})"));
                }

                // Null means input has ended, which stops the loop just as "quit" does;
                // unrecognised input only prints the menu again.
                string line = Console.ReadLine()?.Trim();
                if (line == null || line == "quit")
                {
                    return;
                }

                // Options are numbered from 1, which matches Choose, which subtracts 1 itself.
                if (int.TryParse(line, out int number) && number >= 1 && number <= options.Count)
                {
                    campaign.Choose(number);
                }
                else if (line.StartsWith("wait ") && int.TryParse(line.Substring(5), out int hours) && hours > 0)
                {
                    campaign.PassHours(hours);
                }
            }
        }
    }
}
