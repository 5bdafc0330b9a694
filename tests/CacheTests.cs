/*
 * Checks, for each save call of RemoteApi, the "Scope/Name" signal and JSON body that the
 * GameServer recorded last and how the call changed RemoteApi.cache. For the getters, it checks
 * that a reply set on the server comes back through the success callback. Signals are answered
 * before the call returns, so assertions follow their calls directly; some saves merge into or add
 * onto the init values, while others replace them.
 */
using System;
using System.Collections.Generic;
using SniperRemote.Dtos;
using SniperRemote.Dtos.ClientSharedModels;
using Xunit;

namespace SniperRemote.Client.Tests
{
    /// <summary>
    /// Calls that store into the cache before sending their signal.
    /// </summary>
    public class CacheTests : RemoteApiTest
    {
        [Fact]
        public void SaveCardCollection_MergesOrOverwrites_GetCardCollection()
        {
            // Each test connects first, which fills the cache from the init data; card A starts
            // with a Count of 1.
            Connect();
            var saved = new DictionaryDto<CardCollectionEntry>(new Dictionary<string, CardCollectionEntry> {
                { "B", new CardCollectionEntry { Count = 4 } }
            });

            RemoteApi.SaveCardCollection(saved);
            // Fields left unset still go out in the body, as zeros.
            AssertSent("CardCollectionScope/UpdateCardCollection",
                       "{\"keys\":[\"B\"],\"values\":[{\"Count\":4,\"Index\":0,\"Level\":0,\"TotalAcquired\":0}]}");
            // Card A from the init data survives the plain save, so B is merged into the cached
            // collection.
            Assert.Equal(1, RemoteApi.cache.cardCollection["A"].Count);
            Assert.Equal(4, RemoteApi.cache.cardCollection["B"].Count);

            RemoteApi.SaveCardCollection(saved, true);
            // Index 1 because connecting sends no signal: entry 0 is the merging save above.
            Assert.Equal("CardCollectionScope/OverwriteCardCollection", m_Server.Received[1].Key);
            // With the overwrite flag the cache holds only the saved keys, so A is gone.
            Assert.Equal(new[] { "B" }, RemoteApi.cache.cardCollection.Keys);
            Assert.Equal(4, RemoteApi.cache.cardCollection["B"].Count);

            // The reply must be set before the call; otherwise the server answers 404 with a "No
            // reply for" text.
            m_Server.SetReply("CardCollectionScope/GetCardCollection", 200, "{\"keys\":[\"C\"],\"values\":[{\"Count\":7}]}");
            var collection = Succeeds<DictionaryDto<CardCollectionEntry>>(RemoteApi.GetCardCollection);
            // The getter sends an empty body rather than "{}".
            AssertSent("CardCollectionScope/GetCardCollection", "");
            Assert.Equal(7, collection.ToDictionary()["C"].Count);
        }

        [Fact]
        public void SetDeckAndGearConfiguration_StoreIntoTheCache()
        {
            Connect();

            RemoteApi.SetDeckConfiguration(new DeckConfigurationDto { DeckIndex = 1, CardIndices = new[] { 9, 9, 9 } });
            AssertSent("DeckConfigurationScope/SaveDeckConfiguration", "{\"DeckIndex\":1,\"CardIndices\":[9,9,9]}");
            // DeckIndex 1 replaces the second row, {4, 5, 6} from the init data, and leaves row 0
            // alone.
            Assert.Equal(new[,] { { 1, 2, 3 }, { 9, 9, 9 } }, RemoteApi.cache.deckConfigurations);

            RemoteApi.SetGearConfiguration(new DeckConfigurationDto { DeckIndex = 0, CardIndices = new[] { 3 } });
            AssertSent("DeckConfigurationScope/SaveGearConfiguration", "{\"DeckIndex\":0,\"CardIndices\":[3]}");
            // Only the leading columns are written: the init gear row {7, 8} with indices {3}
            // becomes {3, 8}.
            Assert.Equal(new[,] { { 3, 8 } }, RemoteApi.cache.gearConfigurations);
        }

        [Fact]
        public void SaveChallenges_ReplacesCachedLists()
        {
            Connect();
            RemoteApi.SaveChallenges(new ChallengeDto {
                ActiveChallenges = new List<ChallengeDto.ChallengeData>(),
                CompletedChallenges = new List<string> { "c1", "c2" }
            });
            AssertSent("ChallengeScope/SaveChallenges", "{\"ActiveChallenges\":[],\"CompletedChallenges\":[\"c1\",\"c2\"]}");
            // The init data held one active challenge, so the empty list replaces the cached list
            // rather than merging with it.
            Assert.Empty(RemoteApi.cache.activeChallenges);
            Assert.Equal(new[] { "c1", "c2" }, RemoteApi.cache.completedChallenges);
        }

        [Fact]
        public void SaveCallToActionAlerts_ReplacesCachedAlerts()
        {
            Connect();
            RemoteApi.SaveCallToActionAlerts(new DictionaryDto<int>(new Dictionary<string, int> { { "pvp", 2 } }));
            AssertSent("CallToActionAlertsScope/UpdateCallToActionAlerts", "{\"keys\":[\"pvp\"],\"values\":[2]}");
            // The init alert "store" is gone, so the saved dictionary replaces the cached one.
            Assert.Equal(new Dictionary<string, int> { { "pvp", 2 } }, RemoteApi.cache.callToActionAlerts);
        }

        [Fact]
        public void SaveDateAndTimer_CacheParsedValues()
        {
            Connect();
            RemoteApi.SaveDate(new DateDto { Key = "d2", DateInTicks = 621355968000000000 });
            AssertSent("DatesAndTimersScope/SaveDate", "{\"Key\":\"d2\",\"DateInTicks\":621355968000000000}");
            // DateInTicks is read as DateTime ticks, so this value is cached as midnight on 1
            // January 1970.
            Assert.Equal(new DateTime(1970, 1, 1), RemoteApi.cache.dates["d2"]);

            RemoteApi.SaveTimer(new TimerDto { Key = "t", TimeSpanString = "00:10:00" });
            AssertSent("DatesAndTimersScope/SaveTimer", "{\"Key\":\"t\",\"TimeSpanString\":\"00:10:00\"}");
            // The timer text is parsed as a TimeSpan: "00:10:00" is ten minutes.
            Assert.Equal(TimeSpan.FromMinutes(10), RemoteApi.cache.timers["t"]);
        }

        [Fact]
        public void SetEquippedGuns_CachesTheDto()
        {
            Connect();
            var guns = new EquippedGunsDto();
            RemoteApi.SetEquippedGuns(guns);
            AssertSent("EquippedGunsScope/SetEquippedGuns", "{}");
            // The cache keeps the very instance passed in, not a copy.
            Assert.Same(guns, RemoteApi.cache.equippedGuns);
        }

        [Fact]
        public void SaveGunCollection_ReplacesCachedGuns_GetGunCollection()
        {
            Connect();
            RemoteApi.SaveGunCollection(new DictionaryDto<int>(new Dictionary<string, int> { { "pistol", 1 } }));
            AssertSent("GunCollectionScope/SaveGunCollection", "{\"keys\":[\"pistol\"],\"values\":[1]}");
            // The init rifle entry is dropped: the gun collection is replaced.
            Assert.Equal(new Dictionary<string, int> { { "pistol", 1 } }, RemoteApi.cache.gunCollection);

            // GetGunCollection sends the GetPlayerLoadout signal, so the reply is set under that
            // name.
            m_Server.SetReply("GunCollectionScope/GetPlayerLoadout", 200, "{\"keys\":[\"rifle\"],\"values\":[3]}");
            var guns = Succeeds<DictionaryDto<int>>(RemoteApi.GetGunCollection);
            AssertSent("GunCollectionScope/GetPlayerLoadout", "");
            Assert.Equal(3, guns.ToDictionary()["rifle"]);
        }

        [Fact]
        public void SaveStats_SetsOrIncreases_GetStats()
        {
            Connect();
            RemoteApi.SaveStats(new PlayerStatDto {
                Increase = true,
                Entries = new List<PlayerStatDto.StatEntry> {
                    new PlayerStatDto.StatEntry { StatName = "kills", Value = 3 },
                    new PlayerStatDto.StatEntry { StatName = "deaths", Value = 2 }
                }
            });
            AssertSent("PlayerStatsScope/SetStats",
                       "{\"Entries\":[{\"StatName\":\"kills\",\"Value\":3},{\"StatName\":\"deaths\",\"Value\":2}],\"Increase\":true}");
            // With Increase set, values add onto the cache: kills is 5 from the init data plus 3,
            // giving 8, and deaths, not cached before, starts from 0 to give 2.
            Assert.Equal(8, RemoteApi.cache.playerStatDictionary["kills"]);
            Assert.Equal(2, RemoteApi.cache.playerStatDictionary["deaths"]);

            RemoteApi.SaveStats(new PlayerStatDto {
                Entries = new List<PlayerStatDto.StatEntry> { new PlayerStatDto.StatEntry { StatName = "kills", Value = 1 } }
            });
            // With Increase left false the value is set, so kills drops to 1.
            Assert.Equal(1, RemoteApi.cache.playerStatDictionary["kills"]);

            m_Server.SetReply("PlayerStatsScope/GetStats", 200, "{\"keys\":[\"kills\"],\"values\":[4]}");
            // GetStats also takes a UserIdDto, so it is wrapped in a lambda to fit Succeeds.
            var stats = Succeeds<DictionaryDto<int>>((ok, fail) => RemoteApi.GetStats(new UserIdDto { UserId = "user-2" }, ok, fail));
            AssertSent("PlayerStatsScope/GetStats", "{\"UserId\":\"user-2\"}");
            Assert.Equal(4, stats.ToDictionary()["kills"]);
        }
    }
}
