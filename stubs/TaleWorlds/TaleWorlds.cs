// A stand-in for the game's API, not the game: what the module calls, and the game's side of menus.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;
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
        public Game(GameType gameType) => GameType = gameType;

        public GameType GameType { get; }
    }

    public class ItemObject
    {
        public ItemObject(string stringId) => StringId = stringId;

        public string StringId { get; }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value) => _value = value;

        /// <summary>
        /// This stub only drops a leading "{=id}" from the text; the game's TextObject also looks
        /// up the translation and fills in text variables.
        /// </summary>
        public override string ToString() => _value.StartsWith("{=") ? _value.Substring(_value.IndexOf('}') + 1) : _value;
    }
}

namespace TaleWorlds.Library
{
    public static class MBMath
    {
        public static int ClampInt(int value, int minValue, int maxValue) => Math.Max(minValue, Math.Min(maxValue, value));
    }

    public class InformationMessage
    {
        public InformationMessage(string information) => Information = information;

        public string Information { get; }
    }

    public class InquiryData
    {
        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction)
            => Lines = titleText + "\n" + text;

        internal string Lines { get; }
    }

    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);

        /// <summary>
        /// This stub prints the inquiry and returns at once, so no answer is ever given; the game
        /// shows a popup with buttons instead.
        /// </summary>
        public static void ShowInquiry(InquiryData data, bool pauseGame) => Console.WriteLine(data.Lines);
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectManager
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public static MBObjectManager Instance { get; } = new MBObjectManager();

        public void RegisterObject(ItemObject item) => _objects[item.StringId] = item;

        public T GetObject<T>(string stringId) => (T)_objects[stringId];
    }
}

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType
        {
            SettlementWithBoth
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuContext
    {
        public GameMenu GameMenu { get; set; }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;

        public MenuCallbackArgs(GameMenu menu) => MenuContext = new MenuContext { GameMenu = menu };

        public MenuContext MenuContext { get; }

        public TextObject Tooltip { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class GameMenuOption
    {
        private readonly Func<MenuCallbackArgs, bool> _condition;

        public GameMenuOption(string text, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence)
        {
            Text = new TextObject(text);
            _condition = condition;
            Consequence = consequence;
        }

        public enum LeaveType
        {
            Submenu,
            Leave,
            Wait
        }

        public TextObject Text { get; }

        public TextObject Tooltip { get; private set; }

        internal Action<MenuCallbackArgs> Consequence { get; }

        /// <summary>
        /// The condition's IsEnabled is ignored here, so a disabled option is still listed and
        /// Choose still runs it, whereas the game shows it greyed out and does not let it be
        /// chosen.
        /// </summary>
        internal bool IsShown(GameMenu menu)
        {
            MenuCallbackArgs args = new MenuCallbackArgs(menu);
            bool shown = _condition(args);
            Tooltip = args.Tooltip;
            return shown;
        }
    }

    public class GameMenu
    {
        private readonly Action<MenuCallbackArgs> _init;
        private readonly Func<MenuCallbackArgs, bool> _condition;

        public GameMenu(string stringId, string text, Action<MenuCallbackArgs> init, Func<MenuCallbackArgs, bool> condition = null, Action<MenuCallbackArgs> consequence = null, Action<MenuCallbackArgs, CampaignTime> tick = null)
        {
            StringId = stringId;
            Text = new TextObject(text);
            _init = init;
            _condition = condition;
            Consequence = consequence;
            Tick = tick;
        }

        public enum MenuAndOptionType
        {
            WaitMenuShowOnlyProgressOption
        }

        public string StringId { get; }

        public TextObject Text { get; }

        public List<GameMenuOption> Options { get; } = new List<GameMenuOption>();

        public float Progress { get; private set; }

        public bool IsWaitingAllowed { get; private set; }

        internal Action<MenuCallbackArgs> Consequence { get; }

        internal Action<MenuCallbackArgs, CampaignTime> Tick { get; }

        public static void SwitchToMenu(string menuId)
        {
            GameMenu menu = Campaign.Current.Menus[menuId];
            Campaign.Current.CurrentMenu = menu;
            MenuCallbackArgs args = new MenuCallbackArgs(menu);
            menu._init?.Invoke(args);
            menu._condition?.Invoke(args);
        }

        public void SetTargetedWaitingTimeAndInitialProgress(float hours, float progress) => Progress = progress;

        public void AllowWaitingAutomatically() => IsWaitingAllowed = true;

        public void SetProgressOfWaitingInMenu(float progress) => Progress = progress;
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeVillageStateAction
    {
        /// <summary>
        /// This stub only clears IsRaided; the game's action also changes the village's state and
        /// notifies campaign listeners.
        /// </summary>
        public static void ApplyBySettingToNormal(Settlement settlement) => settlement.IsRaided = false;
    }
}

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore
    {
        void SyncData<T>(string key, ref T data);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddNonSerializedListener(object owner, Action<T> listener) => _listeners.Add(listener);

        internal void Invoke(T value) => _listeners.ForEach(listener => listener(value));
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent => Campaign.Current.SessionLaunched;
    }

    public struct CampaignTime
    {
        private readonly float _hours;

        private CampaignTime(float hours) => _hours = hours;

        public static CampaignTime Now => new CampaignTime(Campaign.Current.Hours);

        public float ElapsedHoursUntilNow => Campaign.Current.Hours - _hours;

        internal static CampaignTime OneHour => new CampaignTime(1f);
    }

    public class CampaignGameStarter : IGameStarter
    {
        internal List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase behavior) => Behaviors.Add(behavior);

        public void AddGameMenu(string menuId, string text, Action<MenuCallbackArgs> init, GameOverlays.MenuOverlayType overlay) => Campaign.Current.Menus[menuId] = new GameMenu(menuId, text, init);

        public void AddWaitGameMenu(string menuId, string text, Action<MenuCallbackArgs> init, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, Action<MenuCallbackArgs, CampaignTime> tick, GameMenu.MenuAndOptionType type)
            => Campaign.Current.Menus[menuId] = new GameMenu(menuId, text, init, condition, consequence, tick);

        public void AddGameMenuOption(string menuId, string optionId, string text, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, bool isLeave = false, int index = -1)
            => Campaign.Current.Menus[menuId].Options.Add(new GameMenuOption(text, condition, consequence));
    }

    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }

        public float Hours { get; private set; }

        public Dictionary<string, GameMenu> Menus { get; } = new Dictionary<string, GameMenu>();

        public GameMenu CurrentMenu { get; internal set; }

        internal CampaignEvent<CampaignGameStarter> SessionLaunched { get; } = new CampaignEvent<CampaignGameStarter>();

        public static Campaign Start(MBSubModuleBase module)
        {
            module.OnSubModuleLoad();
            Current = new Campaign();
            CampaignGameStarter starter = new CampaignGameStarter();
            starter.AddGameMenu("village", "You are in the village.", null, GameOverlays.MenuOverlayType.SettlementWithBoth);
            starter.AddGameMenu("village_looted", "The village has been raided.", null, GameOverlays.MenuOverlayType.SettlementWithBoth);
            module.OnGameStart(new Game(Current), starter);
            starter.Behaviors.ForEach(behavior => behavior.RegisterEvents());
            Current.SessionLaunched.Invoke(starter);
            return Current;
        }

        public List<GameMenuOption> ShownOptions() => CurrentMenu.Options.Where(option => option.IsShown(CurrentMenu)).ToList();

        public void Choose(int number) => ShownOptions()[number - 1].Consequence(new MenuCallbackArgs(CurrentMenu));

        public void PassHours(int hours)
        {
            for (int i = 0; i < hours; i++)
            {
                Hours++;
                GameMenu menu = CurrentMenu;
                if (menu.Tick == null || !menu.IsWaitingAllowed)
                {
                    continue;
                }

                MenuCallbackArgs args = new MenuCallbackArgs(menu);
                menu.Tick(args, CampaignTime.OneHour);
                if (menu.Progress >= 1f)
                {
                    menu.Consequence(args);
                }
            }
        }
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }

        internal Dictionary<Hero, int> Relations { get; } = new Dictionary<Hero, int>();

        public void SetPersonalRelation(Hero otherHero, int value) => Relations[otherHero] = value;
    }

    public static class CharacterRelationManager
    {
        public static int GetHeroRelation(Hero hero1, Hero hero2) => hero1.Relations.TryGetValue(hero2, out int value) ? value : 0;
    }

    public class Settlement
    {
        public static Settlement CurrentSettlement { get; set; }

        public string Name { get; set; }

        public bool IsVillage { get; set; }

        public bool IsRaided { get; set; }

        public float Prosperity { get; set; }

        public List<Hero> Notables { get; } = new List<Hero>();
    }

    public class ItemRoster
    {
        private readonly Dictionary<ItemObject, int> _counts = new Dictionary<ItemObject, int>();

        public int GetItemNumber(ItemObject item) => _counts.TryGetValue(item, out int count) ? count : 0;

        /// <summary>
        /// removeDepleted is ignored here, and counts can drop below zero; in the game,
        /// removeDepleted removes an item from the roster once its count reaches zero.
        /// </summary>
        public void AddToCounts(ItemObject item, int number, bool removeDepleted) => _counts[item] = GetItemNumber(item) + number;
    }

    public class PartyBase
    {
        public static PartyBase MainParty { get; set; }

        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }
}
