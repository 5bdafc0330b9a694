/*
 * Plain serializable records sent and received as JSON for card collections, challenges, deck and
 * gear layouts, dates, timers, player stats and user ids; each carries only public fields.
 */
using System;
using System.Collections.Generic;

namespace SniperRemote.Dtos.ClientSharedModels {
    [Serializable]
    public class CardCollectionEntry {
        public int Count;
        public int Index;
        public int Level;
        public int TotalAcquired;
    }

    [Serializable]
    public class ChallengeDto {
        public List<ChallengeData> ActiveChallenges;
        public List<string> CompletedChallenges;

        [Serializable]
        public class ChallengeData { }
    }

    [Serializable]
    public class MultiDeckConfigurationDto {
        public DeckConfigurationDto[] Configurations;
    }

    [Serializable]
    public class DeckConfigurationDto {
        /// <summary>
        /// Picks the row of the cached layout to change: index 1 replaces the second deck row.
        /// </summary>
        public int DeckIndex;
        /// <summary>
        /// Written over the row from its first column on, so gear row {7, 8} with indices {3}
        /// becomes {3, 8}.
        /// </summary>
        public int[] CardIndices;
    }

    [Serializable]
    public class DateDto {
        public string Key;
        /// <summary>
        /// Read as DateTime ticks, so 621355968000000000 is cached as 1 January 1970.
        /// </summary>
        public long DateInTicks;
    }

    [Serializable]
    public class TimerDto {
        public string Key;
        /// <summary>
        /// Parsed as TimeSpan text: "00:10:00" is cached as ten minutes.
        /// </summary>
        public string TimeSpanString;
    }

    [Serializable]
    public class PlayerStatDto {
        public List<StatEntry> Entries;
        /// <summary>
        /// When set, each entry's value is added to the stat instead of replacing it.
        /// </summary>
        public bool Increase;

        [Serializable]
        public class StatEntry {
            public string StatName;
            public int Value;
        }
    }

    [Serializable]
    public class UserIdDto {
        public string UserId;
    }
}
