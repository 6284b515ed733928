/*
 * Keeps usage counters (first and last use, days used, launches, sessions) in a 28-byte record
 * held by a SoftwareLicense store. The record is loaded lazily on first access and written back
 * after every change. RecordUse adds one launch per call and one day per calendar date, flagging
 * each so RollBackIncrements can undo them. When the store is hardware-bound and a stored date
 * lies after the current time, IsTrialActive is true and Load pins every counter at
 * short.MaxValue.
 */
using System;

namespace Cryptography
{
    internal sealed class UsageTracker
    {
        /// <summary>
        /// File time zero, used as the "no use yet" value for lastUse and written into firstUse
        /// when counters are pinned.
        /// </summary>
        private static DateTime noDate = DateTime.FromFileTime(0);

        internal SoftwareLicense Store;

        private DateTime firstUse = DateTime.Now;
        private DateTime lastUse = noDate;
        private int daysUsed = 0;
        private int launchCount = 0;
        private int sessionCount = 0;
        private bool loaded = false;

        internal bool DayIncremented = false;
        internal bool LaunchIncremented = false;
        /// <summary>
        /// -1 means not yet computed; IsTrialActive stores 1 or 0 here and reuses it for the rest
        /// of the object's life.
        /// </summary>
        internal int TrialStatusCache = -1;

        public UsageTracker(SoftwareLicense store)
        {
            this.Store = store;
        }

        private void EnsureLoaded()
        {
            if (!loaded)
            {
                Load();
                loaded = true;
            }
        }

        internal DateTime FirstUse
        {
            get
            {
                EnsureLoaded();
                return firstUse;
            }
        }

        internal DateTime LastUse
        {
            get
            {
                EnsureLoaded();
                return lastUse;
            }
        }

        internal int DaysUsed
        {
            get
            {
                EnsureLoaded();
                return daysUsed;
            }
            set
            {
                EnsureLoaded();
                daysUsed = value;
                Save();
            }
        }

        internal int LaunchCount
        {
            get
            {
                EnsureLoaded();
                return launchCount;
            }
            set
            {
                EnsureLoaded();
                launchCount = value;
                Save();
            }
        }

        internal int DaysSinceFirstUse
        {
            get
            {
                EnsureLoaded();
                // Counts calendar days inclusively: a first use today gives 1 and one three days
                // ago gives 4, while a first use dated in the future gives short.MaxValue (32767).
                TimeSpan elapsed = DateTime.Now.Date - FirstUse.Date;
                int days = 0;
                if (elapsed.Days < 0)
                {
                    days = short.MaxValue;
                }
                else
                {
                    days = elapsed.Days + 1;
                }
                return days;
            }
            set
            {
                EnsureLoaded();
                // Setting n puts the first use n days back, so setting 0 makes the getter return
                // 1.
                firstUse = DateTime.Now.AddDays(-value);
                Save();
            }
        }

        internal int SessionCount
        {
            get
            {
                EnsureLoaded();
                return sessionCount;
            }
            set
            {
                EnsureLoaded();
                sessionCount = value;
                Save();
            }
        }

        /// <summary>
        /// Does not load first; Save writes the defaults, so a later lazy Load reads them back.
        /// </summary>
        public void Reset()
        {
            firstUse = DateTime.Now;
            lastUse = noDate;
            daysUsed = 0;
            launchCount = 0;
            sessionCount = 0;
            Save();
        }

        internal bool Save()
        {
            byte[] data = Serialize();
            if (data != null)
            {
                Store.Save(data);
            }
            return false;
        }

        internal void Load()
        {
            // Set before Store.Load and IsTrialActive so that the EnsureLoaded call inside
            // CheckTrialWindow does not call Load again.
            loaded = true;
            byte[] data = Store.Load();
            if (data != null)
            {
                Deserialize(data);
            }
            else
            {
                // An empty store is seeded with the defaults at once.
                Save();
            }

            // Pinning happens after the stored values are read, so it overrides them in memory and
            // reaches the store on the next Save.
            if (IsTrialActive)
            {
                launchCount = short.MaxValue;
                daysUsed = short.MaxValue;
                sessionCount = short.MaxValue;
                firstUse = noDate;
            }
        }

        /// <summary>
        /// Undoes only what RecordUse flagged. lastUse moves to the day before firstUse, so unless
        /// that falls on today, the next RecordUse counts a day again.
        /// </summary>
        internal void RollBackIncrements()
        {
            if (DayIncremented)
            {
                DayIncremented = false;
                daysUsed--;
                lastUse = firstUse.AddDays(-1d);
            }
            if (LaunchIncremented)
            {
                LaunchIncremented = false;
                launchCount--;
            }
            Save();
        }

        internal void RecordUse()
        {
            // Nothing is recorded while IsTrialActive is true; on its first evaluation that check
            // also triggers the lazy load through CheckTrialWindow.
            if (!IsTrialActive)
            {
                DateTime now = DateTime.Now;
                if (launchCount < short.MaxValue)
                {
                    launchCount++;
                    LaunchIncremented = true;
                }
                // A day is counted only when today's date differs from lastUse, so several
                // launches on one date add one day.
                if (now.Date != lastUse.Date)
                {
                    if (daysUsed < short.MaxValue)
                    {
                        DayIncremented = true;
                        daysUsed++;
                    }
                    lastUse = now;
                }
                Save();
            }
        }

        internal bool IsTrialActive
        {
            get
            {
                if (TrialStatusCache == -1)
                {
                    TrialStatusCache = CheckTrialWindow() ? 1 : 0;
                }
                return TrialStatusCache == 1;
            }
        }

        /// <summary>
        /// True only when the store is hardware-bound and firstUse or lastUse is later than the
        /// current time.
        /// </summary>
        internal bool CheckTrialWindow()
        {
            EnsureLoaded();
            if (!Store.IsHardwareBound)
            {
                return false;
            }
            DateTime now = DateTime.Now;
            if (!(firstUse > now) && !(lastUse > now))
            {
                return false;
            }
            return true;
        }

        private byte[] Serialize()
        {
            // Layout: bytes 0–7 hold firstUse and 8–15 hold lastUse as file times, followed by
            // daysUsed, launchCount and sessionCount as 4-byte ints at offsets 16, 20 and 24, in
            // the machine's byte order.
            byte[] data = new byte[28];
            BitConverter.GetBytes(firstUse.ToFileTime()).CopyTo(data, 0);
            BitConverter.GetBytes(lastUse.ToFileTime()).CopyTo(data, 8);
            BitConverter.GetBytes(daysUsed).CopyTo(data, 16);
            BitConverter.GetBytes(launchCount).CopyTo(data, 20);
            BitConverter.GetBytes(sessionCount).CopyTo(data, 24);
            return data;
        }

        private void Deserialize(byte[] data)
        {
            // Expects at least 28 bytes; BitConverter throws ArgumentException on a shorter array.
            firstUse = DateTime.FromFileTime(BitConverter.ToInt64(data, 0));
            lastUse = DateTime.FromFileTime(BitConverter.ToInt64(data, 8));
            daysUsed = BitConverter.ToInt32(data, 16);
            launchCount = BitConverter.ToInt32(data, 20);
            sessionCount = BitConverter.ToInt32(data, 24);
        }
    }
}
