/*
 * Tests each call of RemoteApi against a fake server held in m_Server. Each test runs Connect,
 * sets the canned status and body for a signal name, and makes the call through the Succeeds or
 * Fails helpers, which hand over the success and fail callbacks. It then checks the signal name
 * and JSON body that reached the server and what the client wrote to RemoteApi.cache. A reply set
 * with SetReply stays in force for later calls in the same test. Any call whose signal has no
 * reply set is expected to fail. Several assertions rely on values the cache already holds after
 * Connect: key b is z, gems is 5, tier is 3 and medals is 250.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SniperRemote.Dtos;
using SniperRemote.Dtos.KeyValueStore;
using SniperRemote.Dtos.PlayerLoadoutStore;
using SniperRemote.Dtos.ServerInit;
using SniperRemote.Dtos.Store;
using Xunit;

namespace SniperRemote.Client.Tests
{
    /// <summary>
    /// Calls that send a signal and take the server's answer, and the rules they rest on.
    /// </summary>
    public class SignalTests : RemoteApiTest
    {
        /// <summary>
        /// Only a 200 answer counts as success. Even 201, which HTTP treats as success, reaches the
        /// fail callback, with the status as code and the raw body as message.
        /// </summary>
        [Fact]
        public void Non200Answer_ReachesFailCallbackWithCodeAndBody()
        {
            Connect();
            m_Server.SetReply("CardStoreScope/GetStoreData", 201, "created");
            var failure = Fails<CardStoreDto>(RemoteApi.GetCardStoreData);
            Assert.Equal(201, failure.code);
            Assert.Equal("created", failure.message);
        }

        /// <summary>
        /// An exception thrown inside the success callback must not escape the call. Instead it is
        /// written to Console.Error under the CallbackException type name, together with the inner
        /// message.
        /// </summary>
        [Fact]
        public void CallbackException_IsLoggedNotRethrown()
        {
            Connect();
            m_Server.SetReply("CardStoreScope/GetStoreData", 200, "{}");
            var log = new StringWriter();
            // Console.SetError changes the error stream for the whole process. The finally block
            // puts the real stream back even if the call throws, so later tests do not write into
            // this StringWriter.
            var standardError = Console.Error;
            Console.SetError(log);
            try
            {
                RemoteApi.GetCardStoreData(store => throw new InvalidOperationException("boom"), fail => { });
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains("SniperRemote.Client.CallbackException", log.ToString());
            Assert.Contains("boom", log.ToString());
        }

        /// <summary>
        /// Storing a value also writes it to the local game-value cache: v can be read back without
        /// any retrieve. A retrieve returns the server's w, not the cached v.
        /// </summary>
        [Fact]
        public void KeyValueStore_StoreAndRetrieve()
        {
            Connect();
            m_Server.SetReply("KeyValueStoreScope/StoreValue", 200, "{}");
            Succeeds<StoreValueResponse>((ok, fail) =>
                RemoteApi.StoreKeyValue(new StoreValueRequest { key = "k", value = "v" }, ok, fail));
            AssertSent("KeyValueStoreScope/StoreValue", "{\"key\":\"k\",\"value\":\"v\"}");
            Assert.Equal("v", RemoteApi.cache.GetGameValue("k"));

            m_Server.SetReply("KeyValueStoreScope/RetrieveValue", 200, "{\"key\":\"k\",\"value\":\"w\"}");
            var value = Succeeds<RetrieveValueResponse>((ok, fail) =>
                RemoteApi.RetrieveKeyValue(new RetrieveValueRequest { key = "k" }, ok, fail));
            AssertSent("KeyValueStoreScope/RetrieveValue", "{\"key\":\"k\"}");
            Assert.Equal("w", value.value);

            m_Server.SetReply("KeyValueStoreScope/RetrieveMultipleValues", 200, "{\"values\":[{\"key\":\"k\",\"value\":\"w\"}]}");
            var values = Succeeds<RetrieveMultipleValuesResponse>((ok, fail) =>
                RemoteApi.RetrieveMultipleValues(new RetrieveMultipleValuesRequest { keys = new List<string> { "k" } }, ok, fail));
            AssertSent("KeyValueStoreScope/RetrieveMultipleValues", "{\"keys\":[\"k\"]}");
            Assert.Equal("w", values.values.Single().value);
        }

        /// <summary>
        /// Removal is by key prefix. The prefix a. clears a.1 and a.2 but leaves b holding z.
        /// </summary>
        [Fact]
        public void RemoveMultipleKeys_ByPrefixOrAll()
        {
            Connect();
            m_Server.SetReply("KeyValueStoreScope/RemoveMultipleKeysByPrefix", 200, "{}");
            Succeeds<RemoveMultipleKeysResponse>((ok, fail) =>
                RemoteApi.RemoveMultipleKeys(new RemoveMultipleKeysByPrefixRequest { prefix = "a." }, ok, fail));
            AssertSent("KeyValueStoreScope/RemoveMultipleKeysByPrefix", "{\"prefix\":\"a.\"}");
            Assert.Null(RemoteApi.cache.GetGameValue("a.1"));
            Assert.Null(RemoteApi.cache.GetGameValue("a.2"));
            Assert.Equal("z", RemoteApi.cache.GetGameValue("b"));

            // No new reply is set here, so the one set for RemoveMultipleKeysByPrefix earlier
            // still answers. The empty prefix matches every key, so b is removed too.
            Succeeds<RemoveMultipleKeysResponse>((ok, fail) =>
                RemoteApi.RemoveMultipleKeys(new RemoveMultipleKeysByPrefixRequest { prefix = "" }, ok, fail));
            Assert.Null(RemoteApi.cache.GetGameValue("b"));
        }

        /// <summary>
        /// Currency dictionaries travel as parallel keys and values arrays. The request carries the
        /// change, and the answer carries the new totals.
        /// </summary>
        [Fact]
        public void AddAndSubtractCurrency_CacheServerTotals()
        {
            Connect();
            m_Server.SetReply("CurrencyScope/AddCurrency", 200, "{\"keys\":[\"gold\"],\"values\":[150]}");
            var totals = Succeeds<DictionaryDto<int>>((ok, fail) =>
                RemoteApi.AddCurrency(new Dictionary<string, int> { { "gold", 50 } }, ok, fail));
            AssertSent("CurrencyScope/AddCurrency", "{\"keys\":[\"gold\"],\"values\":[50]}");
            // The cache takes the server's total: 50 is sent, 150 comes back, and 150 is cached,
            // not a locally computed sum.
            Assert.Equal(150, totals.ToDictionary()["gold"]);
            Assert.Equal(150, RemoteApi.cache.GetCurrency("gold"));

            m_Server.SetReply("CurrencyScope/SubtractCurrency", 200, "{\"keys\":[\"gold\"],\"values\":[120]}");
            Succeeds<DictionaryDto<int>>((ok, fail) =>
                RemoteApi.SubtractCurrency(new Dictionary<string, int> { { "gold", 30 } }, ok, fail));
            AssertSent("CurrencyScope/SubtractCurrency", "{\"keys\":[\"gold\"],\"values\":[30]}");
            // 30 is subtracted on the server and the answered 120 is cached as it is. Gems, absent
            // from the answer, keeps its value of 5 from Connect.
            Assert.Equal(120, RemoteApi.cache.GetCurrency("gold"));
            Assert.Equal(5, RemoteApi.cache.GetCurrency("gems"));
        }

        /// <summary>
        /// Only the 100 gained is sent. The cache then holds the answered total of 1300.
        /// </summary>
        [Fact]
        public void AddExperience_CachesServerTotal()
        {
            Connect();
            m_Server.SetReply("ExperienceScope/AddExperience", 200, "{\"xp\":1300}");
            var xp = Succeeds<ExperienceDto>((ok, fail) => RemoteApi.AddExperience(100, ok, fail));
            AssertSent("ExperienceScope/AddExperience", "{\"xp\":100}");
            Assert.Equal(1300, xp.xp);
            Assert.Equal(1300, RemoteApi.cache.xp);
        }

        [Fact]
        public void CardStore_GetDataAndBuyCard()
        {
            Connect();
            m_Server.SetReply("CardStoreScope/GetStoreData", 200, "{}");
            Succeeds<CardStoreDto>(RemoteApi.GetCardStoreData);
            // The store read carries an empty body. The purchase serializes the card name and
            // amount as cardName and amount.
            AssertSent("CardStoreScope/GetStoreData", "");

            m_Server.SetReply("CardStoreScope/BuyCard", 200, "{}");
            Succeeds<CardStoreDto>((ok, fail) => RemoteApi.BuyCard("A", 2, ok, fail));
            AssertSent("CardStoreScope/BuyCard", "{\"cardName\":\"A\",\"amount\":2}");
        }

        [Fact]
        public void Store_GetPackAndProductList()
        {
            Connect();
            m_Server.SetReply("PrimaryStoreScope/GetPack", 200, "{}");
            Succeeds<GetPackResponse>((ok, fail) => RemoteApi.GetStorePackInfo(new GetPackRequest { packType = "gold" }, ok, fail));
            AssertSent("PrimaryStoreScope/GetPack", "{\"packType\":\"gold\"}");

            m_Server.SetReply("PrimaryStoreScope/GetProductList", 200, "{}");
            Succeeds<GetProductListResponse>(RemoteApi.GetProductList);
            AssertSent("PrimaryStoreScope/GetProductList", null);
        }

        [Fact]
        public void ProfilesAndAvatars()
        {
            Connect();
            m_Server.SetReply("PublicProfileScope/GetProfiles", 200, "{}");
            Succeeds<UserProfilesDto>((ok, fail) =>
                RemoteApi.GetProfiles(new UserIdListDto { userIds = new List<string> { "user-2" } }, ok, fail));
            // The body field names are pinned with their exact casing: userIds here, but UserId
            // for the avatar call.
            AssertSent("PublicProfileScope/GetProfiles", "{\"userIds\":[\"user-2\"]}");

            m_Server.SetReply("AvatarScope/GetAvatar", 200, "{}");
            Succeeds<AvatarDto>((ok, fail) => RemoteApi.GetAvatar("user-2", ok, fail));
            AssertSent("AvatarScope/GetAvatar", "{\"UserId\":\"user-2\"}");

            // The avatar is cached before the answer, so it stays when the set fails.
            var avatar = new AvatarDto();
            Fails<AvatarDto>((ok, fail) => RemoteApi.SetAvatar(avatar, ok, fail));
            AssertSent("AvatarScope/SetAvatar", "{}");
            Assert.Same(avatar, RemoteApi.cache.MyAvatar);
        }

        [Fact]
        public void PlayerLoadouts_AddAndGet()
        {
            // AddPlayerLoadout takes no callbacks and has no reply set, so the test only checks
            // what was sent. The tier goes out under the capitalized key Tier.
            Connect();
            RemoteApi.AddPlayerLoadout(new PlayerLoadoutDto());
            AssertSent("PlayerLoadoutScope/AddPlayerLoadout", "{}");

            m_Server.SetReply("PlayerLoadoutScope/GetPlayerLoadout", 200, "{}");
            Succeeds<PlayerLoadoutDto>((ok, fail) => RemoteApi.GetPlayerLoadout(2, ok, fail));
            AssertSent("PlayerLoadoutScope/GetPlayerLoadout", "{\"Tier\":2}");
        }

        [Fact]
        public void PvPSessions_CacheTheRank()
        {
            Connect();
            // The server answers with 30 wagered trophies although 20 were sent. The cache takes
            // 30 as wageredMedals. Tier 3 and medals 250 are untouched because this answer does
            // not carry them.
            m_Server.SetReply("PVPSessionScope/BeginSession", 200, "{\"wageredTrophies\":30}");
            Assert.True(Succeeds<bool>((ok, fail) =>
                RemoteApi.BeginPVPSession(new WageredTrophiesDto { wageredTrophies = 20 }, ok, fail)));
            AssertSent("PVPSessionScope/BeginSession", "{\"wageredTrophies\":20}");
            Assert.Equal(new[] { 3, 250, 30 }, new[] { RemoteApi.cache.tier, RemoteApi.cache.medals, RemoteApi.cache.wageredMedals });

            // Answer fields map onto differently named cache fields: trophies becomes medals and
            // wageredTrophies becomes wageredMedals. The answer also sets highestTier.
            m_Server.SetReply("PVPSessionScope/EndSession", 200,
                              "{\"tier\":4,\"highestTier\":5,\"trophies\":300,\"wageredTrophies\":0,\"userName\":\"u\"}");
            Succeeds<bool>((ok, fail) => RemoteApi.EndPVPSession(new PvPSubmitScoreRankDto { score = 7, result = 1 }, ok, fail));
            AssertSent("PVPSessionScope/EndSession", "{\"score\":7,\"result\":1}");
            Assert.Equal(new[] { 4, 5, 300, 0 },
                         new[] { RemoteApi.cache.tier, RemoteApi.cache.highestTier, RemoteApi.cache.medals, RemoteApi.cache.wageredMedals });

            // Only the signal name is checked, not the body. The answer alone moves the cached
            // tier down to 2 and medals to 280.
            m_Server.SetReply("PVPSessionScope/CheckForQuitAndDisconnect", 200,
                              "{\"tier\":2,\"highestTier\":5,\"trophies\":280,\"wageredTrophies\":0,\"userName\":\"u\"}");
            Succeeds<bool>((ok, fail) => RemoteApi.CheckForQuitAndDisconnect(new PvPSubmitScoreRankDto(), ok, fail));
            Assert.Equal("PVPSessionScope/CheckForQuitAndDisconnect", m_Server.Received.Last().Key);
            Assert.Equal(new[] { 2, 280 }, new[] { RemoteApi.cache.tier, RemoteApi.cache.medals });
        }

        /// <summary>
        /// Neither signal has a reply, so all four calls fail. Each one still reaches the server
        /// first. android.test.purchased is routed to the Begin/CancelTestPurchase signals, while
        /// gems_100 goes to the ordinary ones. The exact sequence of four also shows that no retry
        /// or extra signal is sent.
        /// </summary>
        [Fact]
        public void Purchases_ReservedTestIdsGoToTheTestSignals()
        {
            Connect();
            foreach (var productId in new[] { "android.test.purchased", "gems_100" })
            {
                Fails<BeginPurchaseResponse>((ok, fail) =>
                    RemoteApi.BeginPurchase(new BeginPurchaseRequest { productId = productId }, ok, fail));
                Fails<CancelPurchaseResponse>((ok, fail) =>
                    RemoteApi.CancelPurchase(new CancelPurchaseRequest { productId = productId }, ok, fail));
            }
            Assert.Equal(new[] {
                "ReceiptValidationScope/BeginTestPurchase", "ReceiptValidationScope/CancelTestPurchase",
                "ReceiptValidationScope/BeginPurchase", "ReceiptValidationScope/CancelPurchase"
            }, m_Server.Received.Select(signal => signal.Key));
            AssertSent("ReceiptValidationScope/CancelPurchase", "{\"productId\":\"gems_100\"}");
        }

        [Fact]
        public void Purchases_UnpaidFail_PaidAnswerReplacesCurrencies()
        {
            Connect();
            var validate = new ValidateTransactionIdRequest { transactionId = "t1" };
            var give = new GiveProductRequest { productId = "gems_100" };
            // With no reply set, the failure carries code 404. A failed validation or give leaves
            // gems at its earlier 5.
            Assert.Equal(404, Fails<ValidateTransactionIdResponse>((ok, fail) => RemoteApi.ValidateTransactionId(validate, ok, fail)).code);
            AssertSent("ReceiptValidationScope/ValidateTransactionId", "{\"transactionId\":\"t1\"}");
            Fails<ValidateTransactionIdResponse>((ok, fail) => RemoteApi.DevelopmentGiveProduct(give, ok, fail));
            AssertSent("ReceiptValidationScope/GiveProduct", "{\"productId\":\"gems_100\"}");
            Assert.Equal(5, RemoteApi.cache.GetCurrency("gems"));

            // The cached currency is replaced by the answer's currencyDict, not added to. 105
            // replaces 5 here.
            m_Server.SetReply("ReceiptValidationScope/ValidateTransactionId", 200, "{\"currencyDict\":{\"keys\":[\"gems\"],\"values\":[105]}}");
            Succeeds<ValidateTransactionIdResponse>((ok, fail) => RemoteApi.ValidateTransactionId(validate, ok, fail));
            Assert.Equal(105, RemoteApi.cache.GetCurrency("gems"));

            m_Server.SetReply("ReceiptValidationScope/GiveProduct", 200, "{\"currencyDict\":{\"keys\":[\"gems\"],\"values\":[205]}}");
            // Replacement again: the cache ends at 205. Adding would have given 105 + 205 = 310.
            // DevelopmentGiveProduct is sent as GiveProduct and answered with the validation
            // response type.
            Succeeds<ValidateTransactionIdResponse>((ok, fail) => RemoteApi.DevelopmentGiveProduct(give, ok, fail));
            Assert.Equal(205, RemoteApi.cache.GetCurrency("gems"));
        }

        [Fact]
        public void DeleteSave()
        {
            Connect();
            // Deleting the save sends an empty body to DeleteSaveData.
            m_Server.SetReply("SaveDataScope/DeleteSaveData", 200, "{}");
            Succeeds<SaveDataDto>(RemoteApi.DeleteSave);
            AssertSent("SaveDataScope/DeleteSaveData", "");
        }

        [Fact]
        public void SocialSignIns()
        {
            Connect();
            // The same request object feeds both sign-in signals, so both bodies must match
            // exactly.
            var request = new SocialSignInRequestDto { userId = "social-1" };
            m_Server.SetReply("SocialProfileScope/GameCenterSignIn", 200, "{}");
            Succeeds<SocialSignInResponseDto>((ok, fail) => RemoteApi.GameCenterSignIn(request, ok, fail));
            AssertSent("SocialProfileScope/GameCenterSignIn", "{\"userId\":\"social-1\"}");

            m_Server.SetReply("SocialProfileScope/GooglePlayGameServiceSignIn", 200, "{}");
            Succeeds<SocialSignInResponseDto>((ok, fail) => RemoteApi.GooglePlayGameServiceSignIn(request, ok, fail));
            AssertSent("SocialProfileScope/GooglePlayGameServiceSignIn", "{\"userId\":\"social-1\"}");
        }

        [Fact]
        public void ObjectTest_EchoesTheAnswer()
        {
            Connect();
            // The uppercasing comes from the canned reply. The test shows the client passes the
            // answer's text through as it is.
            m_Server.SetReply("TestScope/UppercaseEcho", 200, "{\"text\":\"HELLO\"}");
            var echo = Succeeds<ObjectTestResponse>((ok, fail) => RemoteApi.ObjectTest(new ObjectTestRequest { text = "hello" }, ok, fail));
            AssertSent("TestScope/UppercaseEcho", "{\"text\":\"hello\"}");
            Assert.Equal("HELLO", echo.text);
        }

        /// <summary>
        /// k_ServerTime is a tick count. The fake server answers with the time one day later, as
        /// raw ticks under ServerTime.
        /// </summary>
        [Fact]
        public void SyncTimeToServer_MovesServerTime()
        {
            Connect();
            var serverTime = new DateTime(k_ServerTime).AddDays(1);
            m_Server.SetReply("ServerTimeScope/GetServerTime", 200, "{\"ServerTime\":" + serverTime.Ticks + "}");
            var synced = false;
            RemoteApi.SyncTimeToServer(() => synced = true, fail => { });
            AssertSent("ServerTimeScope/GetServerTime", "");
            // synced is checked right after the call, so the answer must reach the callback before
            // SyncTimeToServer returns.
            Assert.True(synced);
            // The one-minute window leaves room for the cached server time to have moved on by the
            // moment it is read.
            Assert.InRange(RemoteApi.cache.ServerTime, serverTime, serverTime.AddMinutes(1));
        }
    }
}
