using System.Collections.Generic;
using Core.Debugging;
using Core.Utils;
using Kanga.Market;
using KangaObjects;
using UnityEngine;

namespace Core.XP
{
    /// <summary>
    /// Keeps the player's XP level and the XP gained towards the next level in save data. Levels are
    /// numbered from 1 and each takes the xpToComplete of its entry in xpSystemSettings.xpLevelSettings.
    /// </summary>
    public class XPManager : MonoSingleton<XPManager>
    {
        private const string KEY_LEVEL = "xp_level";
        private const string KEY_XP = "xp_current";
        private const int FIRST_LEVEL = 1;

        public int GetLevel()
        {
            return SaveDataManager.GetInt(KEY_LEVEL, FIRST_LEVEL);
        }

        /// <summary>
        /// The XP still missing to finish the current level, e.g. 30 of 100 gained gives 70.
        /// </summary>
        public int GetXPRequiredToLevelUp()
        {
            return System.Math.Max(0, GetXPToComplete(GetLevel()) - GetXP());
        }

        /// <summary>
        /// Whether giving this XP would finish the current level.
        /// </summary>
        public bool WillLevelUp(int xp)
        {
            int xpToComplete = GetXPToComplete(GetLevel());
            return xpToComplete > 0 && GetXP() + xp >= xpToComplete;
        }

        /// <summary>
        /// Adds the XP. Each time the level's xpToComplete is reached the level goes up and the rest is
        /// carried into the next level, so one large gift can pass several levels.
        /// </summary>
        public void GiveXP(int xp)
        {
            int level = GetLevel();
            int current = GetXP() + xp;
            int xpToComplete = GetXPToComplete(level);

            while (xpToComplete > 0 && current >= xpToComplete)
            {
                current -= xpToComplete;
                level++;
                Debugger.Log("XPManager: reached level " + level, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
                xpToComplete = GetXPToComplete(level);
            }

            SaveDataManager.SetInt(KEY_LEVEL, level);
            SaveDataManager.SetInt(KEY_XP, current);
        }

        /// <summary>
        /// The inventory items of the category, less those whose group is listed in
        /// groupIDsToExcludeFromCustomisationScreen.
        /// </summary>
        public List<InventoryItem> GetAllInventoryItemsForCustomisation(string category)
        {
            string[] excludedGroups = GetSettings().groupIDsToExcludeFromCustomisationScreen ?? new string[0];
            return InventoryItemManager.Instance.GetInventoryItems().FindAll(item => item.categoryID == category && System.Array.IndexOf(excludedGroups, item.groupID) < 0);
        }

        private int GetXP()
        {
            return SaveDataManager.GetInt(KEY_XP, 0);
        }

        private static GameSettings.XPSystemSettings GetSettings()
        {
            return Kanga.GameSettingsManager.Instance.GetGameSettings().xpSystemSettings;
        }

        /// <summary>
        /// The xpToComplete of the entry whose levelNumber is the level; a level past the end of the
        /// list takes the last entry's value. 0 before the level settings arrive.
        /// </summary>
        private int GetXPToComplete(int level)
        {
            GameSettings.XPLevelSettings[] levels = GetSettings().xpLevelSettings;
            if (levels == null || levels.Length == 0)
            {
                return 0;
            }

            foreach (GameSettings.XPLevelSettings levelSettings in levels)
            {
                if (levelSettings.levelNumber == level)
                {
                    return levelSettings.xpToComplete;
                }
            }
            return levels[levels.Length - 1].xpToComplete;
        }
    }
}
