using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using SniperRemote.Dtos;
using SniperRemote.Dtos.ClientSharedModels;
using UnityEngine;

namespace SniperRemote.Client
{
    public sealed class DataCache
    {
        /// <summary>
        /// GetGameValue passes each entry through DecryptOther with its own key, so values must be
        /// stored already encrypted under that same key.
        /// </summary>
        internal Dictionary<string, string> m_gameKeyValueStore;
        /// <summary>
        /// GetCurrency passes each entry through DecryptInt with its own key, so counts must be
        /// stored as EncryptInt(key, amount).
        /// </summary>
        internal Dictionary<string, int> m_currencyStore;

        /// <summary>
        /// Its fields are decrypted under the literal key names used in the getters below, not
        /// under the field names.
        /// </summary>
        internal PvPRankDto m_PvPRank;
        internal int m_xp;
        /// <summary>
        /// DateTime ticks from the last SetTimeOffset call; ServerTime builds on this value.
        /// </summary>
        internal long m_LastSyncedTime;

        internal LeaderboardUrlsDto m_LeaderBoardUrlsDto;

        internal Dictionary<string, int> m_GunCollection;

        internal AvatarDto m_MyAvatar;

        internal Dictionary<string, int> m_PlayerStatDictionary;

        internal Dictionary<string, CardCollectionEntry> m_CardCollection;
        /// <summary>
        /// Every cell of each array is decrypted with one shared key, "deckConfigurations" or
        /// "gearConfigurations".
        /// </summary>
        internal int[,] m_DeckConfigurations;
        internal int[,] m_GearConfigurations;

        internal List<ChallengeDto.ChallengeData> m_ActiveChallenges;
        internal List<string> m_CompletedChallenges;

        internal Dictionary<string, int> m_CallToActionAlerts;

        internal EquippedGunsDto m_EquippedGuns;

        internal Dictionary<string, DateTime> m_Dates;

        internal Dictionary<string, TimeSpan> m_Timers;


        public AvatarDto MyAvatar
        {
            get { return m_MyAvatar; }
        }

        public int xp { get { return DecryptInt("xp", m_xp); } }
        /// <summary>
        /// Stopwatch ticks and DateTime ticks are both 100 ns units, so they add directly. Before
        /// the first SetTimeOffset, the stopwatch is stopped at zero and this returns DateTime
        /// ticks 0.
        /// </summary>
        public DateTime ServerTime { get { return new DateTime(m_Stopwatch.Elapsed.Ticks + m_LastSyncedTime); } }
        public int tier { get { return DecryptInt("tier", m_PvPRank.tier); } }
        public int highestTier { get { return DecryptInt("highestTier", m_PvPRank.highestTier); } }
        /// <summary>
        /// The key is "trophies", length 8, so a stored medal count must have been encrypted with a
        /// key of that length.
        /// </summary>
        public int medals { get { return DecryptInt("trophies", m_PvPRank.trophies); } }
        public int wageredMedals { get { return DecryptInt("wageredTrophies", m_PvPRank.wageredTrophies); } }

        public string leaderboardUrlGetAround { get { return m_LeaderBoardUrlsDto.around; } }
        public string leaderboardUrlGetopScore { get { return m_LeaderBoardUrlsDto.topScores; } }
        public string leaderboardUrlGetScore { get { return m_LeaderBoardUrlsDto.playerScore; } }

        /// <summary>
        /// Allocates and decrypts a new dictionary on every read, so repeated access in a loop
        /// repeats the work.
        /// </summary>
        public Dictionary<string, int> gunCollection { get { return DecryptDictionary(m_GunCollection); } }

        public Dictionary<string, int> playerStatDictionary { get { return DecryptDictionary(m_PlayerStatDictionary); } }

        public Dictionary<string, CardCollectionEntry> cardCollection { get { return DecryptDictionary(m_CardCollection); } }
        public int[,] deckConfigurations { get { return DecryptMultiArray("deckConfigurations", m_DeckConfigurations); } }
        public int[,] gearConfigurations { get { return DecryptMultiArray("gearConfigurations", m_GearConfigurations); } }

        public List<ChallengeDto.ChallengeData> activeChallenges { get { return m_ActiveChallenges; } }
        public List<string> completedChallenges { get { return m_CompletedChallenges; } }
        public Dictionary<string, int> callToActionAlerts { get { return m_CallToActionAlerts; } }

        public EquippedGunsDto equippedGuns { get { return m_EquippedGuns; } }
        public Dictionary<string, DateTime> dates { get { return m_Dates; } }
        public Dictionary<string, TimeSpan> timers { get { return m_Timers; } }

        /// <summary>
        /// Not running until SetTimeOffset starts it.
        /// </summary>
        internal Stopwatch m_Stopwatch = new Stopwatch();

        /// <summary>
        /// Only the two key-value stores are created. The other collections stay null until
        /// assigned, and the decrypting getters throw NullReferenceException if read before that.
        /// </summary>
        internal DataCache()
        {
            m_gameKeyValueStore = new Dictionary<string, string>();
            m_currencyStore = new Dictionary<string, int>();
        }

        /// <summary>
        /// A missing key leaves value null, and DecryptOther passes null straight through, so the
        /// caller gets null.
        /// </summary>
        public string GetGameValue(string key)
        {
            string value;
            m_gameKeyValueStore.TryGetValue(key, out value);
            return DecryptOther(key, value);
        }

        public int GetCurrency(string key)
        {
            int value;
            // A missing key reads as 0; only a stored value is run through DecryptInt.
            return m_currencyStore.TryGetValue(key, out value) ? DecryptInt(key, value) : 0;
        }

        /// <summary>
        /// serverTime must be in DateTime ticks. Restarting the stopwatch makes ServerTime count
        /// forward from this moment.
        /// </summary>
        public void SetTimeOffset(long serverTime)
        {
            m_LastSyncedTime = serverTime;
            m_Stopwatch.Reset();
            m_Stopwatch.Start();
        }

        internal IDictionary<string, string> gameKeyValueStore { get { return m_gameKeyValueStore; } }

        /// <summary>
        /// Inverse of EncryptInt: it adds back the key length, reapplies the same XOR, then runs
        /// the four swap stages in the opposite order. Only the key's length matters. Example with
        /// key "xp" (length 2): EncryptInt gives 0 -&gt; 0x55555555 -&gt; 0x55555553. Here
        /// 0x55555553 + 2 -&gt; 0x55555555 -&gt; 0, and the stages leave 0 unchanged.
        /// </summary>
        internal static int DecryptInt(string key, int value)
        {
            value += key.Length;
            value ^= 0x55555555;
            // Each pair of lines exchanges the masked bits with the bits one shift-width above
            // them. Applying a stage twice restores the input, which is why reversing the stage
            // order undoes EncryptInt.
            var tao = (value ^ (value >> 1)) & 0x22222222;
            value = value ^ tao ^ (tao << 1);
            tao = (value ^ (value >> 2)) & 0x0C0C0C0C;
            value = value ^ tao ^ (tao << 2);
            tao = (value ^ (value >> 4)) & 0x00F000F0;
            value = value ^ tao ^ (tao << 4);
            tao = (value ^ (value >> 8)) & 0x0000FF00;
            value = value ^ tao ^ (tao << 8);
            return value;
        }

        /// <summary>
        /// XOR is its own inverse, so this performs exactly the same transformation as
        /// EncryptOther. Null returns null. A non-empty value with an empty key throws
        /// DivideByZeroException from the modulo.
        /// </summary>
        internal static string DecryptOther(string key, string value)
        {
            if (value == null)
            {
                return value;
            }

            // Works on the UTF-16 bytes, so each character's two bytes are XORed with two
            // consecutive key characters.
            byte[] bytes = Encoding.Unicode.GetBytes(value);
            for (int index = 0; index < bytes.Length; ++index)
            {
                // Only the low byte of each key character has any effect once the result is cast
                // back to byte.
                bytes[index] = (byte)((uint)bytes[index] ^ (uint)key[index % key.Length]);
            }
            return Encoding.Unicode.GetString(bytes);

        }

        internal static int EncryptInt(string key, int value)
        {
            int num = (value ^ (value >> 8)) & 0xFF00;
            value = value ^ num ^ (num << 8);
            int num2 = (value ^ (value >> 4)) & 0xF000F0;
            value = value ^ num2 ^ (num2 << 4);
            int num3 = (value ^ (value >> 2)) & 0xC0C0C0C;
            value = value ^ num3 ^ (num3 << 2);
            int num4 = (value ^ (value >> 1)) & 0x22222222;
            value = value ^ num4 ^ (num4 << 1);
            value ^= 0x55555555;
            // Keys of equal length produce identical output for the same value.
            value -= key.Length;
            return value;
        }

        internal static string EncryptOther(string key, string value)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(value);
            for (int index = 0; index < bytes.Length; ++index)
            {
                bytes[index] = (byte)((uint)bytes[index] ^ (uint)key[index % key.Length]);
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Each value is encrypted with its own key. The source dictionary is only read, and a new
        /// one is returned.
        /// </summary>
        internal static Dictionary<string, string> EncryptDictionary(Dictionary<string, string> dict)
        {

            Dictionary<string, string> output = new Dictionary<string, string>();
            using (var enumerator = dict.GetEnumerator())
                while (enumerator.MoveNext())
                    output.Add(enumerator.Current.Key, EncryptOther(enumerator.Current.Key, enumerator.Current.Value));
            return output;
        }

        internal static Dictionary<string, int> EncryptDictionary(Dictionary<string, int> dict)
        {
            Dictionary<string, int> output = new Dictionary<string, int>();
            using (var enumerator = dict.GetEnumerator())
                while (enumerator.MoveNext())
                    output.Add(enumerator.Current.Key, EncryptInt(enumerator.Current.Key, enumerator.Current.Value));
            return output;
        }

        internal static Dictionary<string, CardCollectionEntry> EncryptDictionary(Dictionary<string, CardCollectionEntry> dict)
        {
            Dictionary<string, CardCollectionEntry> output = new Dictionary<string, CardCollectionEntry>();
            using (var enumerator = dict.GetEnumerator())
                while (enumerator.MoveNext())
                {
                    var value = new CardCollectionEntry();
                    // All four card fields use the card's key, matching the decrypt overload
                    // below.
                    value.Count = EncryptInt(enumerator.Current.Key, enumerator.Current.Value.Count);
                    value.Index = EncryptInt(enumerator.Current.Key, enumerator.Current.Value.Index);
                    value.Level = EncryptInt(enumerator.Current.Key, enumerator.Current.Value.Level);
                    value.TotalAcquired = EncryptInt(enumerator.Current.Key, enumerator.Current.Value.TotalAcquired);
                    output.Add(enumerator.Current.Key, value);
                }
            return output;
        }

        internal static Dictionary<string, int> DecryptDictionary(Dictionary<string, int> dict)
        {
            Dictionary<string, int> output = new Dictionary<string, int>();
            using (var enumerator = dict.GetEnumerator())
                while (enumerator.MoveNext())
                    output.Add(enumerator.Current.Key, DecryptInt(enumerator.Current.Key, enumerator.Current.Value));
            return output;
        }

        internal static Dictionary<string, CardCollectionEntry> DecryptDictionary(Dictionary<string, CardCollectionEntry> dict)
        {
            Dictionary<string, CardCollectionEntry> output = new Dictionary<string, CardCollectionEntry>();
            using (var enumerator = dict.GetEnumerator())
                while (enumerator.MoveNext())
                {
                    var value = new CardCollectionEntry();
                    value.Count = DecryptInt(enumerator.Current.Key, enumerator.Current.Value.Count);
                    value.Index = DecryptInt(enumerator.Current.Key, enumerator.Current.Value.Index);
                    value.Level = DecryptInt(enumerator.Current.Key, enumerator.Current.Value.Level);
                    value.TotalAcquired = DecryptInt(enumerator.Current.Key, enumerator.Current.Value.TotalAcquired);
                    output.Add(enumerator.Current.Key, value);
                }
            return output;
        }

        /// <summary>
        /// Returns a new array of the same shape, so a 2x3 input yields a decrypted 2x3 copy and
        /// the stored array is untouched.
        /// </summary>
        internal static int[,] DecryptMultiArray(string key, int[,] array)
        {
            var length1 = array.GetLength(0);
            var length2 = array.GetLength(1);
            var output = new int[length1, length2];
            for (var index1 = 0; index1 < length1; index1++)
            {
                for (var index2 = 0; index2 < length2; index2++)
                {
                    output[index1, index2] = DecryptInt(key, array[index1, index2]);
                }

            }
            return output;


        }

        internal static bool TryParseInt(string value, out int result)
        {
            // Only a leading sign is allowed: "-12" parses, while " 12" or "1,000" return false.
            return int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result);
        }

    }
}
