using System;

namespace Core.Utils
{
    /// <summary>
    /// Counts boots (each start) and sessions (a start, or a resume after a pause) and keeps the
    /// install date, all in save data.
    /// </summary>
    public class UseStatsManager : MonoSingleton<UseStatsManager>
    {
        private const string BOOTS_KEY = "use_stats_boots";
        private const string SESSIONS_KEY = "use_stats_sessions";
        private const string INSTALL_TIME_KEY = "use_stats_install_time";

        private int m_boots;
        private int m_sessions;

        /// <summary>
        /// The first start records the install time; every start counts one boot and one session.
        /// </summary>
        protected override void Init()
        {
            if (SaveDataManager.GetLong(INSTALL_TIME_KEY, 0L) == 0L)
            {
                SaveDataManager.SetLong(INSTALL_TIME_KEY, Date.GetEpochTimeMills());
            }

            m_boots = SaveDataManager.GetInt(BOOTS_KEY, 0) + 1;
            SaveDataManager.SetInt(BOOTS_KEY, m_boots);

            CountSession();
        }

        private void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                CountSession();
            }
        }

        private void CountSession()
        {
            m_sessions = SaveDataManager.GetInt(SESSIONS_KEY, 0) + 1;
            SaveDataManager.SetInt(SESSIONS_KEY, m_sessions);
        }

        public int GetNumberOfBoots()
        {
            return m_boots;
        }

        public int GetNumberOfSessions()
        {
            return m_sessions;
        }

        /// <summary>
        /// Whole calendar days, in local time, from the install date to today: installed
        /// yesterday at 23:59 gives 1 at 00:01 today.
        /// </summary>
        public long NumberOfDaysSinceInstallIgnoringTime()
        {
            DateTime installDay = DateTimeOffset.FromUnixTimeMilliseconds(SaveDataManager.GetLong(INSTALL_TIME_KEY, 0L)).LocalDateTime.Date;
            DateTime today = DateTime.Now.Date;
            return (long)(today - installDay).TotalDays;
        }
    }
}
