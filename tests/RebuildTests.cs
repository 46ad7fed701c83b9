/*
 * Runs the module end to end through Program.Setup and the stub campaign, driving menus with
 * Choose and time with PassHours. Each test builds a fresh campaign, so earlier tests leave no
 * village, party or menu behind. Each test then checks the menu it ends in, the village flags, and
 * the party's grain and hardwood. Popup and message text is checked by reading what the stub wrote
 * to the console.
 */
using System;
using System.IO;
using RebuildLootedVillages.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace RebuildLootedVillages.Tests
{
    // One class, so the tests run one at a time over the stand-in's static state.
    public class RebuildTests
    {
        /// <summary>
        /// The stub's InformationManager writes every inquiry and message to the console, so
        /// collecting it here lets tests assert on popup text.
        /// </summary>
        private readonly StringWriter _printed = new StringWriter();

        public RebuildTests() => Console.SetOut(_printed);

        [Fact]
        public void ConfigTakesHoursFrom12To96AndKeepsTheLastOtherwise()
        {
            // The config file sits beside the module's assembly; it is overwritten for each value
            // and restored in finally, so later tests see the shipped setting.
            string path = Path.Combine(Path.GetDirectoryName(typeof(SubModule).Assembly.Location), "RebuildLootedVillages.txt");
            string shipped = File.ReadAllText(path);
            try
            {
                // In order: 48 is inside 12..96 and is taken, while 200 is out of range and "soon"
                // is not a number, so both must leave the 48 from the previous pass.
                foreach (string value in new[] { "48", "200", "soon" })
                {
                    File.WriteAllText(path, "TimeToRebuild = " + value);
                    Program.Setup(60, 55);
                    Assert.Equal(48f, SubModule.TimeToRebuild);
                }
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void HelpRebuildShowsOnlyForARaidedVillage()
        {
            Campaign campaign = Program.Setup(60, 55);
            // ShownOptions re-runs the conditions, so changing IsRaided or IsVillage hides the
            // option at once.
            GameMenuOption option = Assert.Single(campaign.ShownOptions());
            Assert.Equal("Help rebuild the village", option.Text.ToString());
            Settlement.CurrentSettlement.IsRaided = false;
            Assert.Empty(campaign.ShownOptions());
            Settlement.CurrentSettlement.IsRaided = true;
            Settlement.CurrentSettlement.IsVillage = false;
            Assert.Empty(campaign.ShownOptions());
        }

        [Fact]
        public void TooFewMaterialsStaysAndSpendsNothing()
        {
            Campaign campaign = Program.Setup(49, 80);
            // The first Choose opens the rebuild menu and the second tries to start; 49 grain is
            // one short of the 50 that a full rebuild takes here (60 and 55 end as 10 and 5).
            campaign.Choose(1);
            campaign.Choose(1);
            Assert.Contains("Insufficient Materials", _printed.ToString());
            Assert.Contains("49 grain\n80 hardwood", _printed.ToString());
            Assert.Equal("rebuild_village_menu", campaign.CurrentMenu.StringId);
            Assert.Equal((49, 80), (Program.Count("grain"), Program.Count("hardwood")));
            campaign.Choose(2);
            Assert.Equal("village_looted", campaign.CurrentMenu.StringId);

            campaign = Program.Setup(60, 55);
            campaign.Choose(1);
            campaign.Choose(1);
            // Taking away 20 grain during the wait leaves 40, below the 50 needed, so finishing
            // the wait spends nothing and the village stays raided.
            PartyBase.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), -20, true);
            campaign.PassHours((int)SubModule.TimeToRebuild);
            Assert.Contains("40 grain\n55 hardwood", _printed.ToString());
            Assert.True(Settlement.CurrentSettlement.IsRaided);
            Assert.Equal((40, 55), (Program.Count("grain"), Program.Count("hardwood")));
        }

        [Fact]
        public void WaitingTheWholeTimeRebuildsTheVillage()
        {
            Campaign campaign = Program.Setup(60, 55, 90, -10);
            Settlement village = Settlement.CurrentSettlement;
            float prosperity = village.Prosperity;
            campaign.Choose(1);
            campaign.Choose(1);
            // A quarter of the rebuild time, for example 12 of 48 hours, must leave progress at
            // exactly 0.25; the following full-length wait then finishes the job, and any hours
            // left over pass in the plain village menu.
            campaign.PassHours((int)SubModule.TimeToRebuild / 4);
            Assert.Equal(0.25f, campaign.CurrentMenu.Progress);
            campaign.PassHours((int)SubModule.TimeToRebuild);
            Assert.False(village.IsRaided);
            Assert.Equal(prosperity + 10f, village.Prosperity);
            Assert.Equal(new[] { 100, 10 }, village.Notables.ConvertAll(notable => CharacterRelationManager.GetHeroRelation(Hero.MainHero, notable)));
            Assert.Equal((10, 5), (Program.Count("grain"), Program.Count("hardwood")));
            Assert.Equal("village", campaign.CurrentMenu.StringId);
            Assert.Contains("Village Rebuilt", _printed.ToString());
        }

        [Fact]
        public void StoppingPartWaySpendsNothing()
        {
            Campaign campaign = Program.Setup(60, 55);
            campaign.Choose(1);
            campaign.Choose(1);
            // Six hours in, the wait menu's only option stops the work; the 48 hours that follow
            // pass in the raided-village menu, which has no tick, so nothing changes.
            campaign.PassHours(6);
            campaign.Choose(1);
            campaign.PassHours(48);
            Assert.Contains("You stopped rebuiling before the job was done.", _printed.ToString());
            Assert.Equal("village_looted", campaign.CurrentMenu.StringId);
            Assert.True(Settlement.CurrentSettlement.IsRaided);
            Assert.Equal((60, 55), (Program.Count("grain"), Program.Count("hardwood")));
        }
    }
}
