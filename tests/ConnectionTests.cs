/*
 * Runs RemoteApi's connection life cycle against the GameServer that the base class registers at
 * k_Url with a full set of init data. It checks what the cache decodes from that data, how bad
 * init data and bad urls end, and the events and init handlers along the way. RemoteApi is static,
 * so each handler a test adds is removed in the same test, keeping it from firing in later ones.
 */
using System;
using System.Collections.Generic;
using ShadowNet.SignalClient;
using Xunit;

namespace SniperRemote.Client.Tests
{
    public class ConnectionTests : RemoteApiTest
    {
        [Fact]
        public void ConnectAnonymous_CachesEveryInitItem()
        {
            // The id comes from the GameServer built in the base class.
            Assert.Equal("user-1", Connect());

            var cache = RemoteApi.cache;
            Assert.Equal(1200, cache.xp);
            // The pvpRank item's trophies and wageredTrophies are cached as medals and
            // wageredMedals.
            Assert.Equal(new[] { 3, 4, 250, 10 }, new[] { cache.tier, cache.highestTier, cache.medals, cache.wageredMedals });
            Assert.Equal(100, cache.GetCurrency("gold"));
            // A currency the init data lacks reads as 0.
            Assert.Equal(0, cache.GetCurrency("silver"));
            Assert.Equal("x", cache.GetGameValue("a.1"));
            Assert.Equal(2, cache.gunCollection["rifle"]);
            Assert.Equal(5, cache.playerStatDictionary["kills"]);
            var card = cache.cardCollection["A"];
            Assert.Equal(new[] { 1, 0, 2, 3 }, new[] { card.Count, card.Index, card.Level, card.TotalAcquired });
            // Each entry of Configurations becomes one row of a two-dimensional array.
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, cache.deckConfigurations);
            Assert.Equal(new[,] { { 7, 8 } }, cache.gearConfigurations);
            Assert.Single(cache.activeChallenges);
            Assert.Equal(new[] { "c1" }, cache.completedChallenges);
            Assert.Equal(1, cache.callToActionAlerts["store"]);
            Assert.NotNull(cache.equippedGuns);
            Assert.NotNull(cache.MyAvatar);
            Assert.Equal(new DateTime(1970, 1, 1), cache.dates["d"]);
            Assert.Equal(TimeSpan.FromMinutes(90), cache.timers["t"]);
            // Any time from the init server_time up to a minute later passes, rather than only the
            // exact value.
            Assert.InRange(cache.ServerTime, new DateTime(k_ServerTime), new DateTime(k_ServerTime).AddMinutes(1));
            Assert.Equal(new[] { "/around", "/top", "/me" },
                         new[] { cache.leaderboardUrlGetAround, cache.leaderboardUrlGetopScore, cache.leaderboardUrlGetScore });

            // A second call while open is refused.
            Assert.False(RemoteApi.ConnectAnonymous(k_Url, "device-1"));
        }

        [Fact]
        public void ConnectAnonymous_MissingInitItem_Throws()
        {
            m_Server.InitData.Remove("timers");
            // ConnectAnonymous itself throws, because callbacks run before the call returns;
            // Assert.Throws needs exactly Exception, not a subtype.
            var exception = Assert.Throws<Exception>(() => RemoteApi.ConnectAnonymous(k_Url, "device-1"));
            Assert.Equal("Missing timers in init data payload", exception.Message);
        }

        [Fact]
        public void ConnectAnonymous_Refused_CanRetry_UnknownUrl_Fails()
        {
            var code = 0;
            var errors = 0;
            ConnectionErrorDelegate onError = (errorCode, error) => errors++;
            RemoteApi.connectionErrorEvent += onError;
            try
            {
                // An empty url is refused before anything is called back, so code stays 0 and the
                // null success callback is never reached.
                Assert.False(RemoteApi.ConnectAnonymous("", "device-1", null, (failCode, error) => code = failCode));
                Assert.Equal(0, code);
                // An unknown url is accepted as a call but fails with 404 and raises the error
                // event; errors ends at 1 because the empty url raised nothing.
                Assert.True(RemoteApi.ConnectAnonymous("test://nowhere", "device-1", null, (failCode, error) => code = failCode));
            }
            finally
            {
                RemoteApi.connectionErrorEvent -= onError;
            }
            Assert.Equal(404, code);
            Assert.Equal(1, errors);
            Assert.False(RemoteApi.isConnected);
        }

        [Fact]
        public void Disconnect_ClosesAndRaisesClosedEvent()
        {
            Connect();
            Assert.True(RemoteApi.isConnected);
            Assert.False(RemoteApi.isClosed);

            var closed = 0;
            ConnectionClosedDelegate onClosed = () => closed++;
            RemoteApi.connectionClosedEvent += onClosed;
            RemoteApi.Disconnect();
            RemoteApi.connectionClosedEvent -= onClosed;

            Assert.Equal(1, closed);
            Assert.False(RemoteApi.isConnected);
            Assert.True(RemoteApi.isClosed);
        }

        [Fact]
        public void InitHandlers_CalledWithTheirItemUntilDeregistered()
        {
            var received = new List<string>();
            // Registering for gunCollection is refused, while guns, set to "[1]" in the base
            // class, is accepted.
            Assert.Throws<Exception>(() => RemoteApi.RegisterInitHandler("gunCollection", received.Add));
            RemoteApi.RegisterInitHandler("guns", received.Add);
            try
            {
                Connect();
            }
            finally
            {
                RemoteApi.DeregisterInitHandler("guns");
            }
            // Disconnect first, since a second connect while open is refused.
            RemoteApi.Disconnect();
            Connect();

            // The handler got the item's raw JSON text only once; the second connect, after
            // deregistering, did not call it.
            Assert.Equal(new[] { "[1]" }, received);
        }
    }
}
