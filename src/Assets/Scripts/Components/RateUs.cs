/*
 * Decides when the player may be asked to rate the game and keeps that state in PlayerPrefs:
 * first-use date, last reminder date, a rated flag and a reminder count. Dates are stored as tick
 * strings and read back as DateTime.MaxValue when missing or unreadable. Start records first use
 * once, ShouldPromptForRating reads the state, and RemindLater and Rate update it, with each
 * property setter saving PlayerPrefs at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Components
{
    public class RateUs : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private float _daysUntilPrompt;

        [SerializeField]
        private float _remindPeriod = 1;

        private const float SecondsInADay = 86400;

        #endregion

        #region Delegates

        /// <summary>
        /// Determining if player can be asked to RateMe
        /// </summary>
        /// <returns>true - show popup, false - skip it</returns>
        public delegate bool ShouldRateUs();

        #endregion

        #region Properties

        public DateTime FirstUsed
        {
            get { return GetDate("FirstUsed"); }
            set
            {
                SetDate("FirstUsed", value);
                PlayerPrefs.Save();
            }
        }

        public DateTime LastReminded
        {
            get { return GetDate("LastReminded"); }
            set
            {
                SetDate("LastReminded", value);
                PlayerPrefs.Save();
            }
        }

        public bool RatedThisVersion
        {
            get { return PlayerPrefs.GetInt("RatedVersionKey") == 1; }
            set
            {
                PlayerPrefs.SetInt("RatedVersionKey", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        #region Methods

        private void Start()
        {
            // Only the first Start on a device writes FirstUsed, so later runs keep the original
            // date.
            if (!PlayerPrefs.HasKey("FirstUsed"))
                FirstUsed = DateTime.Now;
        }

        public float LeftRemindDays {
            get
            {
                // Days left until the remind period passes: a period of 1 with a reminder 6 hours
                // ago gives 0.75, and the value turns negative once the period has passed.
                return (float) (_remindPeriod - (DateTime.Now - LastReminded).TotalSeconds/SecondsInADay);
            }
        }

        private void SetDate(string key, DateTime value)
        {
            // PlayerPrefs has no long setter, so the ticks are kept as a string.
            PlayerPrefs.SetString(key, value.Ticks.ToString());
        }

        private DateTime GetDate(string key)
        {
            var storedTicks = PlayerPrefs.GetString(key);
            long ticks = 0;
            if (long.TryParse(storedTicks, out ticks))
            {
                return new DateTime(ticks);
            }
            else
            {
                Debug.LogWarning("GetDate for " + key + " error: " + storedTicks);
                // MaxValue marks an absent date, and ShouldPromptForRating tests for it before
                // checking the remind period.
                return DateTime.MaxValue;
            }
        }

        public bool ShouldPromptForRating()
        {
            var remindedCount = PlayerPrefs.GetInt("RemindedCount", 0);
            // After three RemindLater calls the prompt is never shown again.
            if (remindedCount >= 3)
            {
                return false;
            }

            if (RatedThisVersion)
            {
                return false;
            }

            // A player is first prompted _daysUntilPrompt days after FirstUsed; with no saved
            // reminder date the period check is skipped.
            if ((DateTime.Now - FirstUsed).TotalSeconds < _daysUntilPrompt*SecondsInADay)
            {
                return false;
            }

            if (LastReminded != DateTime.MaxValue)
            {
                if ((DateTime.Now - LastReminded).TotalSeconds < _remindPeriod*SecondsInADay)
                {
                    return false;
                }
            }

            return true;
        }

        public void RemindLater()
        {
            // Stamps the reminder date and counts it, so the third call raises the count to 3 and
            // blocks every later prompt.
            LastReminded = DateTime.Now;
            var remindedCount = PlayerPrefs.GetInt("RemindedCount", 0);
            remindedCount++;
            PlayerPrefs.SetInt("RemindedCount", remindedCount);
            PlayerPrefs.Save();
        }

        public void Rate()
        {
            // The setter writes the flag and saves, so ShouldPromptForRating returns false from
            // now on.
            RatedThisVersion = true;
        }

        #endregion

        #endregion
    }
}
