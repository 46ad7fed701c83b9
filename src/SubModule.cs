using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace RebuildLootedVillages
{
    public class SubModule : MBSubModuleBase
    {
        /// <summary>
        /// The behavior is added only in campaign games, since other game types have no village
        /// menus.
        /// </summary>
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (!(game.GameType is Campaign))
            {
                return;
            }
            CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
            campaignGameStarter.AddBehavior(new RebuildVillageBaseBehavior());
        }

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // Config is read once at module load, before any campaign starts.
            LoadConfig();
        }

        private static void LoadConfig()
        {
            // Without the file, TimeToRebuild stays at 24 hours.
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }

            try
            {
                // Any read or parse failure is swallowed so a bad file leaves the default in
                // place.
                List<string> stringlist = File.ReadAllLines(ConfigFilePath).ToList();
                string ss_nb_seconds = GetElementFromList(stringlist, "TimeToRebuild");
                if (ss_nb_seconds != "")
                {
                    int tmp_nb_seconds = Convert.ToInt32(ss_nb_seconds);
                    // Values outside 12 to 96 hours are ignored rather than clamped, for example
                    // 200 keeps the current value.
                    if (tmp_nb_seconds >= 12 && tmp_nb_seconds <= 96)
                        TimeToRebuild = tmp_nb_seconds;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the first line whose text before its first "=" matches the name and returns the
        /// text after its last "=", trimmed; "TimeToRebuild = 48" gives "48".
        /// </summary>
        private static string GetElementFromList(List<string> stringlist, string elementname)
        {
            if (elementname == "")
                return "";
            foreach (string str in stringlist)
            {
                if (!str.Contains("="))
                {
                    continue;
                }

                string find_element = str.Split('=').First().Trim();
                if (find_element == elementname)
                    return str.Split('=').Last().Trim();
            }

            return "";
        }
        private static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RebuildLootedVillages.txt");
        public static float TimeToRebuild = 24f;
    }
}
