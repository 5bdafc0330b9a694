using System;
using System.Collections.Generic;
using System.Linq;
using SniperRemote.Client;
using Stubs;
using Xunit;

// RemoteApi is static: tests run one at a time, each disconnecting when it is done.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SniperRemote.Client.Tests
{
    /// <summary>
    /// Registers a game server stand-in with small init data under k_Url for each test.
    /// </summary>
    public abstract class RemoteApiTest : IDisposable
    {
        protected const string k_Url = "test://game-server";
        protected const long k_ServerTime = 639000000000000000;

        protected readonly GameServer m_Server = new GameServer(k_Url, "user-1");

        protected RemoteApiTest()
        {
            var init = m_Server.InitData;
            init["keyValueStore"] = "{\"keys\":[\"a.1\",\"a.2\",\"b\"],\"values\":[\"x\",\"y\",\"z\"]}";
            init["currency"] = "{\"keys\":[\"gold\",\"gems\"],\"values\":[100,5]}";
            init["xp"] = "{\"xp\":1200}";
            init["pvpRank"] = "{\"tier\":3,\"highestTier\":4,\"trophies\":250,\"wageredTrophies\":10,\"userName\":\"u\"}";
            init["server_time"] = "{\"ServerTime\":" + k_ServerTime + "}";
            init["gunCollection"] = "{\"keys\":[\"rifle\"],\"values\":[2]}";
            init["playerStats"] = "{\"keys\":[\"kills\"],\"values\":[5]}";
            init["cardCollection"] = "{\"keys\":[\"A\"],\"values\":[{\"Count\":1,\"Index\":0,\"Level\":2,\"TotalAcquired\":3}]}";
            init["leaderboard_urls"] = "{\"around\":\"/around\",\"topScores\":\"/top\",\"playerScore\":\"/me\"}";
            init["avatar"] = "{}";
            init["deckConfiguration"] = "{\"Configurations\":[{\"CardIndices\":[1,2,3]},{\"CardIndices\":[4,5,6]}]}";
            init["gearConfiguration"] = "{\"Configurations\":[{\"CardIndices\":[7,8]}]}";
            init["challenges"] = "{\"ActiveChallenges\":[{}],\"CompletedChallenges\":[\"c1\"]}";
            init["callToActionAlerts"] = "{\"keys\":[\"store\"],\"values\":[1]}";
            init["equippedGuns"] = "{}";
            init["dates"] = "{\"keys\":[\"d\"],\"values\":[621355968000000000]}";
            init["timers"] = "{\"keys\":[\"t\"],\"values\":[\"01:30:00\"]}";
            init["guns"] = "[1]";
        }

        public void Dispose()
        {
            RemoteApi.Disconnect();
        }

        protected static string Connect()
        {
            string userId = null;
            Assert.True(RemoteApi.ConnectAnonymous(k_Url, "device-1", id => userId = id));
            return userId;
        }

        /// <summary>
        /// The last signal the server received: "Scope/Name" and its JSON body.
        /// </summary>
        protected void AssertSent(string signal, string json)
        {
            Assert.Equal(new KeyValuePair<string, string>(signal, json), m_Server.Received.Last());
        }

        /// <summary>
        /// Makes the call and returns what reached its success callback; its fail callback must
        /// not be called.
        /// </summary>
        protected static T Succeeds<T>(Action<Action<T>, Action<FailResponse>> call)
        {
            T result = default(T);
            FailResponse failure = null;
            call(response => result = response, fail => failure = fail);
            Assert.Null(failure);
            Assert.NotNull(result);
            return result;
        }

        /// <summary>
        /// Makes the call and returns what reached its fail callback; its success callback must
        /// not be called.
        /// </summary>
        protected static FailResponse Fails<T>(Action<Action<T>, Action<FailResponse>> call)
        {
            var succeeded = false;
            FailResponse failure = null;
            call(response => succeeded = true, fail => failure = fail);
            Assert.False(succeeded);
            Assert.NotNull(failure);
            return failure;
        }
    }
}
