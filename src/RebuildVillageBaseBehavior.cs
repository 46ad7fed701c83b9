/*
 * Adds a way to rebuild a raided village: the player spends 50 grain and 50 hardwood and waits a
 * set number of hours, after which the village returns to normal, gains prosperity and its
 * notables like the player more. The menus are registered at each session launch. Choosing to
 * start calls RebuildVillage, which checks materials, records the start time and duration, and
 * opens a wait menu whose tick turns elapsed hours into progress. When the wait finishes,
 * OnRebuildEnd checks the materials again before applying the effects. The start time and duration
 * are shared between these steps and are saved with the game.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace RebuildLootedVillages
{
    internal class RebuildVillageBaseBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Kept by SyncData, so a save loaded mid-rebuild goes on with the same wait.
        /// </summary>
        private CampaignTime _startTimeOfRebuilding;

        /// <summary>
        /// Rebuild length in hours, copied from SubModule.TimeToRebuild when rebuilding starts, so
        /// a running wait keeps its length; it is both the wait target and the progress divisor.
        /// </summary>
        private float _rebuildingDuration;

        public override void RegisterEvents()
        {
            // A non-serialized listener is not stored in the save, so the menus are registered
            // again at each session launch.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddRebuildMenuItems);
        }

        private void AddRebuildMenuItems(CampaignGameStarter campaignGameStarter)
        {
            // The option appears on the looted-village menu only when the current settlement is a
            // village that is raided; in every other case the condition returns false and hides
            // it.
            campaignGameStarter.AddGameMenuOption("village_looted", "rebuild_village", "{=rebuild_village}Help rebuild the village", delegate (MenuCallbackArgs args)
            {
                if (!Settlement.CurrentSettlement.IsVillage)
                {
                    return false;
                }

                if (!Settlement.CurrentSettlement.IsRaided)
                {
                    return false;
                }

                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                args.Tooltip = new TextObject("You can rebuild the village if you have the materials.");
                args.IsEnabled = true;
                return true;
            }, delegate { GameMenu.SwitchToMenu("rebuild_village_menu"); }, false, 1);
            // The 50 grain and 50 hardwood named here match the thresholds checked in
            // RebuildVillage and OnRebuildEnd, so any change must touch all three.
            campaignGameStarter.AddGameMenu("rebuild_village_menu", "{=rebuild_village_menu}You can help rebuild the village if you have 50 grain and 50 hardwood. It will take an entire day to make things right.", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            campaignGameStarter.AddGameMenuOption("rebuild_village_menu", "rebuild_village_start", "{=rebuild_village_start}Start rebuilding the village.", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;

                return true;
            }, delegate
            {
                // Materials are checked only when the option is clicked, not in its condition, so
                // the option stays enabled and a shortfall is reported by RebuildVillage.
                RebuildVillage();
            });
            campaignGameStarter.AddGameMenuOption("rebuild_village_menu", "rebuild_village_decline", "{=rebuild_village_decline}Leave", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;

                return true;
            }, delegate { GameMenu.SwitchToMenu("village_looted"); });
            // The wait target is set from _rebuildingDuration when the menu opens, and
            // OnRebuildEnd runs when the wait completes.
            campaignGameStarter.AddWaitGameMenu("rebuild_village_wait", "Vilage rebuilding in progress...", delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_rebuildingDuration, 0f);
                args.MenuContext.GameMenu.AllowWaitingAutomatically();
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.AllowWaitingAutomatically();
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;

                return true;
            }, delegate
            {
                OnRebuildEnd();
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is elapsed hours over duration; for example, 6 hours into a 24-hour
                // rebuild gives 0.25.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTimeOfRebuilding.ElapsedHoursUntilNow / _rebuildingDuration);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
            // Leaving here costs nothing, because items are only removed in OnRebuildEnd.
            campaignGameStarter.AddGameMenuOption("rebuild_village_wait", "rebuild_village_wait_leave", "{=rebuild_village_wait_leave}Stop your rebuilding efforts", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;

                return true;
            }, delegate
            {
                InformationManager.DisplayMessage(new InformationMessage("You stopped rebuiling before the job was done."));
                GameMenu.SwitchToMenu("village_looted");
            });
        }

        /// <summary>
        /// Counts grain and hardwood by item id; for example, 60 grain and 40 hardwood fails the
        /// check, and the inquiry lists both counts while the menu stays where it is.
        /// </summary>
        private void RebuildVillage()
        {
            int grainCount = PartyBase.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("grain"));
            int hardwoodCount = PartyBase.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("hardwood"));
            if (grainCount < 50 || hardwoodCount < 50)
            {
                string message = "You do not possess the resources required.\n";
                message += "You have:\n";
                message += grainCount + " grain\n";
                message += hardwoodCount + " hardwood";
                InformationManager.ShowInquiry(new InquiryData("Insufficient Materials", message, true, false, "OK", "", null, null), true);
            }
            else
            {
                // Both fields are set before switching, because the wait menu's init reads
                // _rebuildingDuration.
                _startTimeOfRebuilding = CampaignTime.Now;
                _rebuildingDuration = SubModule.TimeToRebuild;
                GameMenu.SwitchToMenu("rebuild_village_wait");
            }
        }

        private void OnRebuildEnd()
        {
            // Grain may be eaten during the wait; RebuildVillage then shows what is missing.
            if (PartyBase.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("grain")) < 50 || PartyBase.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("hardwood")) < 50)
            {
                GameMenu.SwitchToMenu("rebuild_village_menu");
                RebuildVillage();
                return;
            }

            // The village is set back to normal first, then prosperity rises by 10; for example,
            // 200 becomes 210.
            ChangeVillageStateAction.ApplyBySettingToNormal(Settlement.CurrentSettlement);
            Settlement.CurrentSettlement.Prosperity += 10f;

            GetCreditForHelping();
            // Items are removed only after both counts were confirmed to be at least 50, so this
            // deduction cannot take either count below zero.
            PartyBase.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), -50, true);
            PartyBase.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("hardwood"), -50, true);
            string message = "Your men have successfully rebuilt the village of " + Settlement.CurrentSettlement.Name + ".";
            message += " The local notables were impressed with your generosity.";
            InformationManager.ShowInquiry(new InquiryData("Village Rebuilt", message, true, false, "OK", "", null, null), true);

            // Returns to the normal village menu, since the village is no longer looted.
            GameMenu.SwitchToMenu("village");
        }

        /// <summary>
        /// Adds 20 relation with each notable of the current settlement; a settlement with no
        /// notables changes nothing.
        /// </summary>
        private void GetCreditForHelping()
        {
            int relationChange = 20;
            foreach (Hero notable in Settlement.CurrentSettlement.Notables)
            {
                JustAddRelation(Hero.MainHero, notable, relationChange);
            }
        }

        /// <summary>
        /// Reads hero1's relation with hero2, adds the change, clamps the result to -100..100 and
        /// writes it back; for example, 90 plus 20 gives 110, which is clamped to 100.
        /// </summary>
        private void JustAddRelation(Hero hero1, Hero hero2, int relationChange)
        {
            int heroRelation = CharacterRelationManager.GetHeroRelation(hero1, hero2);
            heroRelation += relationChange;
            heroRelation = MBMath.ClampInt(heroRelation, -100, 100);
            hero1.SetPersonalRelation(hero2, heroRelation);
        }

        private void TakeMenuAction()
        {
        }

        /// <summary>
        /// The string keys identify the values in a save, so renaming them would stop saves that
        /// already exist from restoring them.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("_startTimeOfRebuilding", ref _startTimeOfRebuilding);
            dataStore.SyncData("_rebuildingDuration", ref _rebuildingDuration);
        }
    }
}
