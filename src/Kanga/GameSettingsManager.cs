using System.Collections;
using UnityEngine;

using Core.Debugging;
using Core.Utils;
using Kanga.Utils;
using KangaObjects;
using KangaRequests;

namespace Kanga
{
    /// <summary>
    /// Holds the game settings: from the start, the copy cached from the last server answer, else
    /// the defaults shipped as Resources/GameSettings; RequestGameSettings asks the server for
    /// newer ones.
    /// </summary>
    public class GameSettingsManager : MonoSingleton<GameSettingsManager>
    {
        private const string CACHED_SETTINGS_KEY = "cached_game_settings";
        private const string DEFAULT_SETTINGS_RESOURCE = "GameSettings";

        private GameSettings m_gameSettings;

        protected override void Init()
        {
            string json = SaveDataManager.GetString(CACHED_SETTINGS_KEY, null) ?? Resources.Load<TextAsset>(DEFAULT_SETTINGS_RESOURCE).text;
            m_gameSettings = new GameSettings();
            m_gameSettings.FromJson(json);
        }

        public GameSettings GetGameSettings()
        {
            return m_gameSettings;
        }

        /// <summary>
        /// Every answer, cached, fresh or failed, raises KangaEvents.GameSettingsUpdated.
        /// </summary>
        public void RequestGameSettings()
        {
            CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
            searchCriteria.type = typeof(GameSettings);

            BaseOptions options = new BaseOptions();
            options.requestGroupId = GetInstanceID().ToString();

            Documents.GetDocuments(options, searchCriteria, GameSettingsFailCallback, GameSettingsSuccessCallback, GameSettingsSuccessCallback);
        }

        /// <summary>
        /// A newer answer replaces the settings held and is cached for the next start.
        /// </summary>
        private void GameSettingsSuccessCallback(ResponseObjectHandler objHandler)
        {
            if (objHandler.GetNumHits() > 0)
            {
                GameSettings received = objHandler.GetHitFromIndex<GameSettings>(0);
                if (received.IsNewer(m_gameSettings))
                {
                    m_gameSettings = received;
                    SaveDataManager.SetString(CACHED_SETTINGS_KEY, objHandler.GetHitJson(0));
                }
            }

            KangaEvents.SendGameSettingsUpdated();
        }

        private void GameSettingsFailCallback(Hashtable error)
        {
            Debugger.Log("Game settings request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            KangaEvents.SendGameSettingsUpdated();
        }
    }
}
