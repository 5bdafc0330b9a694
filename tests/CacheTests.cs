using System.Collections.Generic;
using SniperRemote.Dtos;
using SniperRemote.Dtos.ClientSharedModels;
using Xunit;

namespace SniperRemote.Client.Tests
{
    /// <summary>
    /// Jobs that store into the cache before sending their signal.
    /// </summary>
    public class CacheTests : RemoteApiTest
    {
        [Fact]
        public void SaveCardCollection_MergesOrOverwrites_GetCardCollection()
        {
            Connect();
            var saved = new DictionaryDto<CardCollectionEntry>(new Dictionary<string, CardCollectionEntry> {
                { "B", new CardCollectionEntry { Count = 4 } }
            });

            RemoteApi.SaveCardCollection(saved);
            AssertSent("CardCollectionScope/UpdateCardCollection",
                       "{\"keys\":[\"B\"],\"values\":[{\"Count\":4,\"Index\":0,\"Level\":0,\"TotalAcquired\":0}]}");
            Assert.Equal(1, RemoteApi.cache.cardCollection["A"].Count);
            Assert.Equal(4, RemoteApi.cache.cardCollection["B"].Count);

            RemoteApi.SaveCardCollection(saved, true);
            Assert.Equal("CardCollectionScope/OverwriteCardCollection", m_Server.Received[1].Key);
            Assert.Equal(new[] { "B" }, RemoteApi.cache.cardCollection.Keys);
            Assert.Equal(4, RemoteApi.cache.cardCollection["B"].Count);

            m_Server.SetReply("CardCollectionScope/GetCardCollection", 200, "{\"keys\":[\"C\"],\"values\":[{\"Count\":7}]}");
            var collection = Succeeds<DictionaryDto<CardCollectionEntry>>(RemoteApi.GetCardCollection);
            AssertSent("CardCollectionScope/GetCardCollection", "");
            Assert.Equal(7, collection.ToDictionary()["C"].Count);
        }

        [Fact]
        public void SetDeckAndGearConfiguration_StoreIntoTheCache()
        {
            Connect();

            RemoteApi.SetDeckConfiguration(new DeckConfigurationDto { DeckIndex = 1, CardIndices = new[] { 9, 9, 9 } });
            AssertSent("DeckConfigurationScope/SaveDeckConfiguration", "{\"DeckIndex\":1,\"CardIndices\":[9,9,9]}");
            Assert.Equal(new[,] { { 1, 2, 3 }, { 9, 9, 9 } }, RemoteApi.cache.deckConfigurations);

            RemoteApi.SetGearConfiguration(new DeckConfigurationDto { DeckIndex = 0, CardIndices = new[] { 3 } });
            AssertSent("DeckConfigurationScope/SaveGearConfiguration", "{\"DeckIndex\":0,\"CardIndices\":[3]}");
            Assert.Equal(new[,] { { 3, 8 } }, RemoteApi.cache.gearConfigurations);
        }
    }
}
