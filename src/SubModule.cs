/*
 * Loads the mod: at load it reads an optional text file next to the assembly to set the rebuild
 * length in hours, and at game start it adds the rebuild behavior to campaign games only.
 */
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
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // The cast to CampaignGameStarter below depends on this check.
            if (!(game.GameType is Campaign))
            {
                return;
            }
            ((CampaignGameStarter)gameStarterObject).AddBehavior(new RebuildVillageBaseBehavior());
        }

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            LoadConfig();
        }

        /// <summary>
        /// A missing file, an unparsable number or a value outside 12..96 leaves the default of 24;
        /// for example, "TimeToRebuild = 48" gives 48, while 100 is ignored.
        /// </summary>
        private static void LoadConfig()
        {
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }

            try
            {
                List<string> lines = File.ReadAllLines(ConfigFilePath).ToList();
                string hoursText = GetElementFromList(lines, "TimeToRebuild");
                if (hoursText != "")
                {
                    int hours = Convert.ToInt32(hoursText);
                    if (hours >= 12 && hours <= 96)
                        TimeToRebuild = hours;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the trimmed text after the last '=' on the first line whose trimmed text before
        /// the first '=' matches the name, or "" if no line matches; for example, "a=b=c" gives
        /// "c".
        /// </summary>
        private static string GetElementFromList(List<string> lines, string elementName)
        {
            if (elementName == "")
                return "";
            foreach (string line in lines)
            {
                if (!line.Contains("="))
                {
                    continue;
                }

                string name = line.Split('=').First().Trim();
                if (name == elementName)
                    return line.Split('=').Last().Trim();
            }

            return "";
        }
        private static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RebuildLootedVillages.txt");
        public static float TimeToRebuild = 24f;
    }
}
