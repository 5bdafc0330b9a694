using System.Collections.Generic;
using System;

using UnityEngine;
using SniperRemote.Dtos;
using SniperRemote.Dtos.Store;
using SniperRemote.Dtos.KeyValueStore;
using SniperRemote.Dtos.ServerInit;
using SniperRemote.Dtos.ClientSharedModels;
using SniperRemote.Dtos.PlayerLoadoutStore;
using ShadowNet.SignalClient;

namespace SniperRemote.Client {
    /// <summary>
    /// Provides a collection of methods for communicating with the game server.
    /// Each method is wrapper around a networked remote signal, with much of the
    /// precursor setting up functions happening in the Connect method of the signal manager.
    /// </summary>
    public static class RemoteApi {

        #region SignalManager

        // Lazy initialized signal manager singleton instance.
        static SignalManager s_Manager = null;

        /// <summary>
        /// The first access to any member, including isConnected or an event subscription, creates
        /// the manager and its game object.
        /// </summary>
        static SignalManager manager {
            get {
                if (s_Manager == null) {
                    s_Manager = CreateManagerInstance();
                }
                return s_Manager;
            }
        }

        /// <summary>
        /// Create new SignalManager component instance on a new persistent game object.
        /// </summary>
        static SignalManager CreateManagerInstance() {
            // DontDestroyOnLoad keeps the object, and with it the connection, alive across scene
            // loads.
            var go = new GameObject("SignalManagerSingleton");
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go.AddComponent<SignalManager>();
        }

        /// <summary>
        /// Provide access to the signal connection open state of the signal manager.
        /// </summary>
        public static bool isConnected { get { return manager.IsOpen; } }

        /// <summary>
        /// Provide access to the signal connection closed state of the signal manager.
        /// </summary>
        public static bool isClosed { get { return manager.IsClosed; } }

        /// <summary>
        /// Connection error delegate in case of errors received from remote.
        /// </summary>
        public static event ConnectionErrorDelegate connectionErrorEvent {
            // Subscriptions are stored on the manager, not on this class, so they forward to it
            // and create it on first use.
            add { manager.connectionErrorEvent += value; }
            remove { manager.connectionErrorEvent -= value; }
        }

        /// <summary>
        /// Connection closed delegate when we disconnect.
        /// </summary>
        public static event ConnectionClosedDelegate connectionClosedEvent {
            add { manager.connectionClosedEvent += value; }
            remove { manager.connectionClosedEvent -= value; }
        }

        /// <summary>
        /// Session recovery started delegate.
        /// </summary>
        public static event SessionRecoveryBeginDelegate sessionRecoveryBeginEvent {
            add { manager.sessionRecoveryBeginEvent += value; }
            remove { manager.sessionRecoveryBeginEvent -= value; }
        }

        /// <summary>
        /// Session recovery ended delegate.
        /// </summary>
        public static event SessionRecoveryEndDelegate sessionRecoveryEndEvent {
            add { manager.sessionRecoveryEndEvent += value; }
            remove { manager.sessionRecoveryEndEvent -= value; }
        }

        /// <summary>
        /// Response pending started delegate (when request answer is delayed).
        /// </summary>
        public static event ResponsePendingStartDelegate responsePendingBeginEvent {
            add { manager.responsePendingBeginEvent += value; }
            remove { manager.responsePendingBeginEvent -= value; }
        }

        /// <summary>
        /// Response pending ended delegate.
        /// </summary>
        public static event ResponsePendingEndDelegate responsePendingEndEvent {
            add { manager.responsePendingEndEvent += value; }
            remove { manager.responsePendingEndEvent -= value; }
        }

        #endregion SignalManager

        #region private data

        // Callbacks for response of init data.
        static Action<string> s_LoginSuccessCallback = null;
        static Action<int, string> s_LoginFailCallback = null;
        static bool s_IsConnecting = false;

        // The init data cache.
        static DataCache s_Cache = null;
        /// <summary>
        /// The cache is null until the first successful connect, so every method that touches it
        /// throws NullReferenceException before then.
        /// </summary>
        public static DataCache cache { get { return s_Cache; } }

        /// <summary>
        /// Constants for init data event names.  Used when registering callbacks on
        /// arrival of these pieces of data on OnConnectSuccessCallback.
        /// </summary>
        public static readonly IList<string> k_InitDataNames = new List<string> {
                                            "guns",
                                            "cards",
                                            "missions",
                                            "player",
                                            "crates",
                                            "tier_trophy",
                                            "game_economy",
                                            "photon_config"
        }.AsReadOnly();

        static Dictionary<string, Action<string>> s_InitEvents = null;

        #endregion private data

        #region signal helpers

        /// <summary>
        /// Serializes the request with JsonUtility and routes the reply through a CallbackAdapter
        /// typed for TResponse.
        /// </summary>
        static void SimpleSignal<TRequest, TResponse>(string signalScope, string signalName, TRequest request,
            Action<TResponse> successCallback, Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<TResponse>(successCallback, failCallback);
            manager.SendSignal(signalScope, signalName,
                               JsonUtility.ToJson(request),
                               adapter.Invoke);
        }

        #endregion signal helpers

        #region methods

        /// <summary>
        /// The Call To Action Alerts previously contained in the registered init data.
        /// Used to update the server value for call to action alerts of a specific object.
        /// The DictionaryDto passed as an argument is the entire dictionary, not just the
        /// key value pair being updated.
        /// </summary>
        /// <param name="dto"> Call To Action Alerts Dictionary </param>
        public static void SaveCallToActionAlerts(DictionaryDto<int> dto) {
            // cache locally.
            cache.m_CallToActionAlerts = dto.ToDictionary();

            // send to server.
            var s = JsonUtility.ToJson(dto);
            // This is fire-and-forget: the empty lambda ignores the reply, so a server-side
            // failure is never reported and the local cache keeps the new value.
            manager.SendSignal("CallToActionAlertsScope", "UpdateCallToActionAlerts",
                               s, (x, t, msg) => { });
        }

        /// <summary>
        /// Save complete card collection data on server to what's given as the dto param.
        /// </summary>
        /// <param name="dto"> Card collection data. </param>
        public static void SaveCardCollection(DictionaryDto<CardCollectionEntry> dto, bool overwrite = false) {
            // With overwrite set, the local collection is emptied before the merge, and the server
            // is told to replace its collection rather than update it.
            if (overwrite) {
                s_Cache.m_CardCollection.Clear();
            }

            // cache locally, encrypting only the saved entries.
            foreach (var kv in DataCache.EncryptDictionary(dto.ToDictionary())) {
                s_Cache.m_CardCollection[kv.Key] = kv.Value;
            }

            // send to server.
            var s = JsonUtility.ToJson(dto);
            manager.SendSignal("CardCollectionScope", overwrite ? "OverwriteCardCollection" : "UpdateCardCollection", s, (x, t, msg) => { });
        }

        /// <summary>
        /// Gets the card collection data data asynchronosly via the given success and
        /// fail callbacks.  There will be a failure if no collection ever
        /// existed on the server for this user.
        /// </summary>
        public static void GetCardCollection(Action<DictionaryDto<CardCollectionEntry>> successCallback,
                                             Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<DictionaryDto<CardCollectionEntry>>(successCallback, failCallback);

            manager.SendSignal("CardCollectionScope", "GetCardCollection",
                               "", adapter.Invoke);
        }

        /// <summary>
        /// Gets the card store data asynchronosly via the given success and fail callbacks.
        /// </summary>
        public static void GetCardStoreData(Action<CardStoreDto> successCallback,
                                            Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<CardStoreDto>(successCallback, failCallback);
            manager.SendSignal("CardStoreScope", "GetStoreData", "", adapter.Invoke);
        }

        /// <summary>
        /// Purchases the specified number of given card asynchronosly via the given success
        /// and fail callbacks.
        /// </summary>
        /// <param name="cardName">Id of the card being purchased.</param>
        /// <param name="amount"> Number card to purchase. </param>
        public static void BuyCard(string cardName, int amount, Action<CardStoreDto> successCallback,
                                   Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<CardStoreDto>(successCallback, failCallback);
            manager.SendSignal("CardStoreScope", "BuyCard",
                                JsonUtility.ToJson(new BuyCardDto() { cardName = cardName, amount = amount }),
                                adapter.Invoke);
        }

        /// <summary>
        /// Saves the given challenges on server and in the registered init data.
        /// </summary>
        /// <param name="dto">Challenge data.</param>
        public static void SaveChallenges(ChallengeDto dto) {
            // cache locally.
            cache.m_ActiveChallenges = dto.ActiveChallenges;
            cache.m_CompletedChallenges = dto.CompletedChallenges;

            // send to server.
            var s = JsonUtility.ToJson(dto);
            manager.SendSignal("ChallengeScope", "SaveChallenges", s, (x, t, msg) => { });
        }

        /// <summary>
        /// Register a callback to be invoked when init data with the given name is received.
        /// The name of the init fields are contained in the k_InitDataNames constant.
        /// </summary>
        /// <param name="dataName"> Name of the init data field to register event on. </param>
        /// <param name="callback"> Method to invoke. </param>
        public static void RegisterInitHandler(string dataName, Action<string> callback) {
            // The handler map is created lazily, so handlers can be registered before any
            // connection exists.
            if (s_InitEvents == null) {
                s_InitEvents = new Dictionary<string, Action<string>>();
            }

            // Only names in k_InitDataNames are accepted. Dictionary.Add throws on a name that is
            // already registered, so each name holds one handler; deregister it before registering
            // a replacement.
            if (k_InitDataNames.Contains(dataName)) {
                s_InitEvents.Add(dataName, callback);
            }
            else {
                throw new Exception("Invalid data name for init data.");
            }
        }

        /// <summary>
        /// Removes the callback for the init event with the given name.
        /// </summary>
        /// <param name="dataName">Name of the init data field to deregester event on.</param>
        public static void DeregisterInitHandler(string dataName) {
            // Removing a name that was never registered is a no-op.
            if (s_InitEvents != null) {
                s_InitEvents.Remove(dataName);
            }
        }

        /// <summary>
        /// Asynchronously connects with the given url and device id.  Informs the
        /// signal that we want to connect anonymously.
        /// </summary>
        /// <param name="url">Url to connect to.</param>
        /// <param name="deviceId">Device id, could be android id etc.</param>
        /// <param name="successCallback">Delegate to invoke on success.</param>
        /// <param name="failCallback">Delegate to invoke on failure.</param>
        /// <returns>True if we successfully attempted connecting, otherwise false.</returns>
        public static bool ConnectAnonymous(string url, string deviceId, Action<string> successCallback = null,
                                            Action<int, string> failCallback = null)
        {
            // A new attempt is made only when the socket is not open and no attempt is pending;
            // otherwise the call returns false and the callbacks passed in are ignored.
            if (!manager.IsOpen && !s_IsConnecting) {
                s_IsConnecting = true;

                s_LoginSuccessCallback = successCallback;
                s_LoginFailCallback = failCallback;

                var payload = new AuthenticationPayload(EAuthenticationMethod.Anonymous, deviceId);
                // When Connect itself refuses to start, nothing else will clear this state, so the
                // flag and callbacks are reset here to allow a retry.
                if(manager.Connect(url, payload, OnConnectSuccessCallback, OnConnectFailCallback)) {
                    return true;
                }

                s_IsConnecting = false;
                s_LoginSuccessCallback = null;
                s_LoginFailCallback = null;
            }

            return false;
        }

        /// <summary>
        /// Callback response on successful connection to remote with init data.  Processes
        /// the data and invokes the appropriate callback.
        /// </summary>
        /// <param name="userId">User id we logged in as.</param>
        /// <param name="initData">Assorted generic init data.</param>
        static void OnConnectSuccessCallback(string userId, Dictionary<string, string> initData) {
            // The connecting flag is cleared first, so a handler that throws later still leaves
            // the API ready for another connect attempt.
            s_IsConnecting = false;

            // A fresh cache replaces any earlier one on every successful connect, so values cached
            // in a previous session are discarded rather than merged.
            s_Cache = new DataCache();

            // Load game key value store
            string str;
            if(initData.TryGetValue("keyValueStore", out str)) {
                var keyValuePair = JsonUtility.FromJson<DictionaryDto<string>>(str);
                s_Cache.m_gameKeyValueStore = DataCache.EncryptDictionary(keyValuePair.ToDictionary());
            }
            else {
                throw new Exception("Missing keyValueStore in init data payload.");
            }

            // currency.
            if(initData.TryGetValue("currency", out str)) {
                var currencies = JsonUtility.FromJson<DictionaryDto<int>>(str);
                s_Cache.m_currencyStore = DataCache.EncryptDictionary(currencies.ToDictionary());
            }
            else {
                throw new Exception("Missing currency in init data payload.");
            }

            // xp.
            if(initData.TryGetValue("xp", out str)) {
                var xp = JsonUtility.FromJson<ExperienceDto>(str);
                s_Cache.m_xp = DataCache.EncryptInt("xp", xp.xp);
            }
            else {
                throw new Exception("Missing xp in init data payload.");
            }

            // tier.
            if(initData.TryGetValue("pvpRank", out str)) {
                var pvpRank = JsonUtility.FromJson<PvPRankDto>(str);
                var encryptPvPRank = new PvPRankDto {
                    highestTier =  DataCache.EncryptInt("highestTier", pvpRank.highestTier),
                    tier = DataCache.EncryptInt("tier", pvpRank.tier),
                    trophies = DataCache.EncryptInt("trophies", pvpRank.trophies),
                    wageredTrophies = DataCache.EncryptInt("wageredTrophies", pvpRank.wageredTrophies),
                    userName = DataCache.EncryptOther("userName", pvpRank.userName)
                };
                s_Cache.m_PvPRank = encryptPvPRank;
            }
            else {
                throw new Exception("Missing tier in init data payload.");
            }

            // server time.
            if(initData.TryGetValue("server_time", out str)) {
                var time = JsonUtility.FromJson<ServerTimeDto>(str);
                // The server time sets the offset used for all server-based time calculations;
                // SyncTimeToServer can refresh it later.
                s_Cache.SetTimeOffset(time.ServerTime);
            }
            else {
                throw new Exception("Missing time in init data payload.");
            }

            // gun collection
            if(initData.TryGetValue("gunCollection", out str)) {
                var gunColl = JsonUtility.FromJson<DictionaryDto<int>>(str);
                s_Cache.m_GunCollection = DataCache.EncryptDictionary(gunColl.ToDictionary());
            }
            else {
                throw new Exception("Missing gun collection in init data payload.");
            }

            //player stats
            if(initData.TryGetValue("playerStats", out str)) {
                var playerStat = JsonUtility.FromJson<DictionaryDto<int>>(str);
                s_Cache.m_PlayerStatDictionary = DataCache.EncryptDictionary(playerStat.ToDictionary());
            }
            else {
                throw new Exception("Missing player stats in init data payload.");
            }

            // card collection
            if(initData.TryGetValue("cardCollection", out str)) {
                var cardColl = JsonUtility.FromJson<DictionaryDto<CardCollectionEntry>>(str);
                s_Cache.m_CardCollection = DataCache.EncryptDictionary(cardColl.ToDictionary());
            }
            else {
                throw new Exception("Missing card collection in init data payload.");
            }

            //leader board url
           if(initData.TryGetValue("leaderboard_urls", out str)){
                s_Cache.m_LeaderBoardUrlsDto = JsonUtility.FromJson<LeaderboardUrlsDto>(str);
            }
            else {
                throw new Exception("Missing leaderboard_urls in init data payload.");
            }

            //avatar
           if(initData.TryGetValue("avatar", out str)){
                s_Cache.m_MyAvatar = JsonUtility.FromJson<AvatarDto>(str);
            }
            else {
                throw new Exception("Missing avatar in init data payload.");
            }

            // deck configuration
            if(initData.TryGetValue("deckConfiguration", out str)) {
                var deckConfig = JsonUtility.FromJson<MultiDeckConfigurationDto>(str);
                int nDecks = deckConfig.Configurations.Length;
                int nCards = deckConfig.Configurations[0].CardIndices.Length;
                
                // Each cell is encrypted under the same "deckConfigurations" key, so every entry
                // of the grid decrypts the same way no matter its deck or slot.
                s_Cache.m_DeckConfigurations = new int[nDecks, nCards];

                for (int d = 0; d < nDecks; ++d) {
                    for (int c = 0; c < nCards; ++c) {
                        s_Cache.m_DeckConfigurations[d, c] = DataCache.EncryptInt("deckConfigurations", deckConfig.Configurations[d].CardIndices[c]);
                    }
                }
            }
            else {
                throw new Exception("Missing deck congifuration in init data payload.");
            }


            //gear configuration
            if(initData.TryGetValue("gearConfiguration", out str)) {
            	// Gear configurations share the deck DTO and the same sizing rule: at least one
            	// configuration, and none shorter than the first.
            	var gearConfig = JsonUtility.FromJson<MultiDeckConfigurationDto>(str);
            	int nDecks = gearConfig.Configurations.Length;
            	int nCards = gearConfig.Configurations[0].CardIndices.Length;

            	s_Cache.m_GearConfigurations = new int[nDecks, nCards];

            	for (int d = 0; d < nDecks; ++d) {
            		for (int c = 0; c < nCards; ++c) {
            			s_Cache.m_GearConfigurations[d, c] = DataCache.EncryptInt("gearConfigurations", gearConfig.Configurations[d].CardIndices[c]);
            		}
            	}
            }
            else {
            	throw new Exception("Missing gear configuration in init data payload.");
            }


            //challenges
            if(initData.TryGetValue("challenges", out str)) {
                var challenges = JsonUtility.FromJson<ChallengeDto>(str);
                // Missing challenge lists are replaced with empty ones, so callers can iterate
                // them without null checks.
                s_Cache.m_ActiveChallenges = (challenges.ActiveChallenges == null) ? new List<ChallengeDto.ChallengeData>() : challenges.ActiveChallenges;
                s_Cache.m_CompletedChallenges = (challenges.CompletedChallenges == null) ? new List<string>() : challenges.CompletedChallenges;
            }
            else {
                throw new Exception("Missing challenges in init data payload.");
            }

            // CTA alerts
            if(initData.TryGetValue("callToActionAlerts", out str)) {
                var ctaAlerts = JsonUtility.FromJson<DictionaryDto<int>>(str);
                s_Cache.m_CallToActionAlerts = ctaAlerts.ToDictionary();
            }
            else {
                throw new Exception("Missing call to action alerts in init data payload.");
            }

            // equipped guns
            if(initData.TryGetValue("equippedGuns", out str)) {
                s_Cache.m_EquippedGuns = JsonUtility.FromJson<EquippedGunsDto>(str);
            }
            else {
                throw new Exception("Missing equipped guns in init data payload.");
            }

            // dates
            if(initData.TryGetValue("dates", out str)) {
                // Dates arrive as tick counts (100-nanosecond units since 0001-01-01). For
                // example, 621355968000000000 becomes 1970-01-01 00:00:00. The resulting DateTime
                // has Kind Unspecified.
                var datesDict = JsonUtility.FromJson<DictionaryDto<long>>(str); // Unity's JsonUtility doesn't deserialize DateTimes
                var serversDates = datesDict.ToDictionary();

                var clientDates = new Dictionary<string, DateTime>(serversDates.Count);
                foreach (var serversDate in serversDates) {
                    clientDates[serversDate.Key] = new DateTime(serversDate.Value);
                }
                s_Cache.m_Dates = clientDates;
            }
            else {
                throw new Exception("Missing dates in init data payload");
            }

            // timers
            if(initData.TryGetValue("timers", out str)) {
                var timersDict = JsonUtility.FromJson<DictionaryDto<string>>(str);
                var serversTimers = timersDict.ToDictionary();

                var clientTimers = new Dictionary<string, TimeSpan>(serversTimers.Count);
                foreach (var serversTimer in serversTimers) {
                    // Timer strings must be in a format TimeSpan.Parse accepts, such as "01:30:00"
                    // for ninety minutes; any other text throws FormatException and aborts the
                    // rest of init.
                    clientTimers[serversTimer.Key] = TimeSpan.Parse(serversTimer.Value);
                }
                s_Cache.m_Timers = clientTimers;
            }
            else {
                throw new Exception("Missing timers in init data payload");
            }

            // invoke callback delegates for init data.
            if (s_InitEvents != null) {
                foreach (var kv in initData) {
                    Action<string> callback;
                    if (s_InitEvents.TryGetValue(kv.Key, out callback)) {
                        if (callback != null) {
                            callback(kv.Value);
                        }
                    }
                }
            }

            // Successful login callback
            var successCallback = s_LoginSuccessCallback;
            s_LoginSuccessCallback = null;
            s_LoginFailCallback = null;
            if (successCallback != null) {
                successCallback(userId);
            }
        }

        /// <summary>
        /// Internal fail callback for connection process.  Simply relays to user callback.
        /// </summary>
        /// <param name="code">Fail error code.</param>
        /// <param name="error">Fail error text.</param>
        static void OnConnectFailCallback(int code, string error) {
            // The fail path mirrors the success path: the state is cleared before the user
            // callback runs, so that callback may call ConnectAnonymous again.
            s_IsConnecting = false;

            var callback = s_LoginFailCallback;

            s_LoginSuccessCallback = null;
            s_LoginFailCallback = null;

            if (callback != null) {
                callback(code, error);
            }
        }

        /// <summary>
        /// Add the given amount of currency of given type to the player account asynchronously
        /// via the given success and fail callbacks.
        /// </summary>
        /// <param name="currencies">Dictionary containing key/value pairs of currencies.</param>
        public static void AddCurrency(Dictionary<string, int> currencies, Action<DictionaryDto<int>> successCallback,
                                       Action<FailResponse> failCallback)
        {
            var value = new DictionaryDto<int>(currencies);
            var adapter = new SuccessInterceptingCallbackAdapter<DictionaryDto<int>, DictionaryDto<int>>(UpdateCache,
                                                                                                         successCallback,
                                                                                                         failCallback);

            manager.SendSignal("CurrencyScope", "AddCurrency",
                               JsonUtility.ToJson(value), adapter.Invoke);
        }

        /// <summary>
        /// Subtracts the amount of the given currencies from player account asynchronously
        /// via the given success and fail callbacks.
        /// </summary>
        /// <param name="currencies">Dictionary containing key/value pairs of currencies.</param>
        public static void SubtractCurrency(Dictionary<string, int> currencies, Action<DictionaryDto<int>> successCallback,
                                            Action<FailResponse> failCallback)
        {
            var value = new DictionaryDto<int>(currencies);
            var adapter = new SuccessInterceptingCallbackAdapter<DictionaryDto<int>, DictionaryDto<int>>(UpdateCache,
                                                                                                         successCallback,
                                                                                                         failCallback);
            manager.SendSignal("CurrencyScope", "SubtractCurrency",
                               JsonUtility.ToJson(value), adapter.Invoke);
        }

        /// <summary>
        /// Values returned by the server overwrite the cached amounts per currency key, each
        /// encrypted under its own key name. Currencies not in the reply keep their cached values.
        /// </summary>
        static void UpdateCache(DictionaryDto<int> updatedValues, Action<DictionaryDto<int>> successCallback) {
            var currencyDict = cache.m_currencyStore;
            foreach(var updatedValue in updatedValues.MakeEnumerable()) {
                currencyDict[updatedValue.Key] = DataCache.EncryptInt(updatedValue.Key, updatedValue.Value);
            }
            // successCallback is called without a null check, so AddCurrency and SubtractCurrency
            // need a non-null success callback.
            successCallback(updatedValues);
        }

        /// <summary>
        /// Update the date with the given  date inticks for the given key on server and locally.
        /// </summary>
        public static void SaveDate(DateDto dto) {
            // The cache is updated before sending, and the reply is ignored, so the local value
            // stands even if the server rejects it.
            cache.m_Dates[dto.Key] = new DateTime(dto.DateInTicks);
            var str = JsonUtility.ToJson(dto);
            manager.SendSignal("DatesAndTimersScope", "SaveDate", str, (x, t, msg) => { });
        }

        /// <summary>
        /// Update the timer with the given  time span string for the given key on server and locally.
        /// </summary>
        public static void SaveTimer(TimerDto dto) {
            // An unparsable TimeSpanString throws here, before anything is cached or sent.
            cache.m_Timers[dto.Key] = TimeSpan.Parse(dto.TimeSpanString);
            var str = JsonUtility.ToJson(dto);
            manager.SendSignal("DatesAndTimersScope", "SaveTimer", str, (x, t, msg) => { });
        }

        /// <summary>
        /// Updates the deck configuration on server and in the registered init data.
        /// </summary>
        /// <param name="dto">Deck configuration.</param>
        public static void SetDeckConfiguration(DeckConfigurationDto dto) {
            // DeckIndex must lie inside the grid built at connect time, and CardIndices can be no
            // longer than its card count, or the array index throws.
            var deckIndex = dto.DeckIndex;

            // cache
            for (int c = 0; c < dto.CardIndices.Length; ++c) {
                s_Cache.m_DeckConfigurations[deckIndex, c] = DataCache.EncryptInt("deckConfigurations", dto.CardIndices[c]);
            }

            // send
            var str = JsonUtility.ToJson(dto);
            manager.SendSignal("DeckConfigurationScope", "SaveDeckConfiguration", str, (x, t, msg) => { });
        }

        /// <summary>
        /// Updates the gear configuration on server and in the registered init data.
        /// </summary>
        /// <param name="dto">Gear configuration.</param>
        public static void SetGearConfiguration(DeckConfigurationDto dto) {
            var deckIndex = dto.DeckIndex;

            // cache
            for (int c = 0; c < dto.CardIndices.Length; ++c) {
                s_Cache.m_GearConfigurations[deckIndex, c] = DataCache.EncryptInt("gearConfigurations", dto.CardIndices[c]);
            }

            // send
            var str = JsonUtility.ToJson(dto);
            manager.SendSignal("DeckConfigurationScope", "SaveGearConfiguration", str, (x, t, msg) => { });
        }

        /// <summary>
        /// Will disconnect if currently connected(even if connection is still in process).
        /// </summary>
        public static void Disconnect() {
            manager.Disconnect();
        }

        /// <summary>
        /// Set equipped gun on server and locally.
        /// </summary>
        /// <param name="dto"> Equipped guns dto.</param>
        public static void SetEquippedGuns(EquippedGunsDto dto) {
            s_Cache.m_EquippedGuns = dto;
            manager.SendSignal("EquippedGunsScope", "SetEquippedGuns", JsonUtility.ToJson(dto), (x, t, msg) => { });
        }

        /// <summary>
        /// Returns the new total amount of experience in a callback.
        /// </summary>
        /// <param name="amount"> Amount of experience to add.</param>
        public static void AddExperience(int amount, Action<ExperienceDto> successCallback, Action<FailResponse> failCallback) {
            // The success callback is required because the adapter lambda always calls it after
            // updating the cached xp.
            if (successCallback == null) {
                throw new ArgumentNullException();
            }

            var adapter = new CallbackAdapter<ExperienceDto>(xp => {
                // The server returns the new total, not the amount added, so it replaces the
                // cached xp.
                s_Cache.m_xp = DataCache.EncryptInt("xp", xp.xp);
                successCallback(xp);
            }, failCallback);

            manager.SendSignal("ExperienceScope", "AddExperience",
                               JsonUtility.ToJson(new ExperienceDto {xp = amount}), adapter.Invoke);
        }

        /// <summary>
        /// Update the gun collection on the server and locally with the given dto.
        /// </summary>
        /// <param name="dto">Gun collection data.</param>
        public static void SaveGunCollection(DictionaryDto<int> dto) {
            //cache locally
            s_Cache.m_GunCollection = DataCache.EncryptDictionary(dto.ToDictionary());
            // send to server
            var str = JsonUtility.ToJson(dto);
            manager.SendSignal("GunCollectionScope", "SaveGunCollection", str, (x, t, msg) => { });
        }

        /// <summary>
        /// Retrieves the saved gun collection on the server asynchronously via the given
        /// success and fail callbacks.  Will get a fail if there never was data saved.
        /// </summary>
        public static void GetGunCollection(Action<DictionaryDto<int>> successCallback,
                                            Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<DictionaryDto<int>>(successCallback, failCallback);
            manager.SendSignal("GunCollectionScope", "GetPlayerLoadout", "", adapter.Invoke);
        }

        /// <summary>
        /// Update existing played stats on server and locally with given dto.
        /// If dto's Increase field is true the stats will  be incremented rather than
        /// overwritten.
        /// </summary>
        /// <param name="dto"> Player stat dto.</param>
        public static void SaveStats(PlayerStatDto dto) {

            foreach (var entry in dto.Entries) {
                int value;

                // With Increase set, the new value is the decrypted cached value plus the entry.
                // For example, cached 5 plus entry 3 stores 8. A stat not yet cached takes the
                // entry value as is.
                if (dto.Increase && cache.m_PlayerStatDictionary.TryGetValue(entry.StatName, out value)) {
                    value = DataCache.DecryptInt(entry.StatName, value) + entry.Value;
                }
                else {
                    value = entry.Value;
                }

                cache.m_PlayerStatDictionary[entry.StatName] = DataCache.EncryptInt(entry.StatName, value);
            }
            

            // send to server.
            manager.SendSignal("PlayerStatsScope", "SetStats",
                               JsonUtility.ToJson(dto), (x, t, msg) => { });
        }

        /// <summary>
        /// Get player stats for the userId in the given dto asynchronously via the success
        /// and fail callbacks.
        /// </summary>
        public static void GetStats(UserIdDto dto, Action<DictionaryDto<int>> successCallback,
                                    Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<DictionaryDto<int>>(successCallback, failCallback);

            manager.SendSignal("PlayerStatsScope", "GetStats",
                               JsonUtility.ToJson(dto), adapter.Invoke);
        }

        /// <summary>
        /// Ask remote signal for a random pack from the selected pack type category asynchronously
        /// via the given success and fail callbacks.
        /// </summary>
        /// <param name="request">Pack request.</param>
        public static void GetStorePackInfo(GetPackRequest request,
                                              Action<GetPackResponse> successCallback,
                                              Action<FailResponse> failCallback)
        {
            string s = JsonUtility.ToJson(request);
            var adapter = new CallbackAdapter<GetPackResponse>(successCallback, failCallback);
            manager.SendSignal("PrimaryStoreScope", "GetPack", s, adapter.Invoke);
        }

        /// <summary>
        /// Asynchronously retrieves the product list for the in-store iap via the given success
        /// and fail callbacks.
        /// </summary>
        public static void GetProductList(Action<GetProductListResponse> successCallback,
                                          Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<GetProductListResponse>(successCallback, failCallback);
            // A null payload is sent here, whereas other parameterless signals send an empty
            // string.
            manager.SendSignal("PrimaryStoreScope", "GetProductList", null, adapter.Invoke);
        }

        /// <summary>
        /// Get profile data for the users in the given dto asynchronously via the given
        /// success and fail callbacks.
        /// </summary>
        public static void GetProfiles(UserIdListDto userIdListDto, Action<UserProfilesDto> successCallback,
                                       Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<UserProfilesDto>(successCallback, failCallback);

            manager.SendSignal("PublicProfileScope", "GetProfiles",
                               JsonUtility.ToJson(userIdListDto), adapter.Invoke);
        }

        /// <summary>
        /// Gets the avatar of the given user asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        public static void GetAvatar(string userId, Action<AvatarDto> successCallback, Action<FailResponse> failCallback) {
            var adapter = new CallbackAdapter<AvatarDto>(successCallback, failCallback);
            var idDto = new UserIdDto { UserId = userId };

            manager.SendSignal("AvatarScope", "GetAvatar",
                               JsonUtility.ToJson(idDto), adapter.Invoke);
        }

        /// <summary>
        /// Sets the avatar on server asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        public static void SetAvatar(AvatarDto dto, Action<AvatarDto> successCallback, Action<FailResponse> failCallback) {
            if (dto == null) {
                throw new ArgumentNullException("dto");
            }

            var adapter = new CallbackAdapter<AvatarDto>(successCallback, failCallback);
            // The avatar is cached before the server answers, so a failed set still leaves the new
            // avatar locally.
            s_Cache.m_MyAvatar = dto; // cache locally.
            manager.SendSignal("AvatarScope", "SetAvatar", JsonUtility.ToJson(dto), adapter.Invoke);
        }

        /// <summary>
        /// Save the current player loadout on server.
        /// </summary>
        /// <param name="loadoutDTO">Loadout data.</param>
        public static void AddPlayerLoadout(PlayerLoadoutDto loadoutDTO) {
            manager.SendSignal("PlayerLoadoutScope",
                               "AddPlayerLoadout",
                               JsonUtility.ToJson(loadoutDTO),
                               (x, t, msg) => { });
        }

        /// <summary>
        /// Gets a stored player loadout for the given loadout tier asynchronously via
        /// the given success and fail callbacks.
        /// </summary>
        public static void GetPlayerLoadout(int tier, Action<PlayerLoadoutDto> successCallback,
                                            Action<FailResponse> failCallback)
        {
            var request = new PlayerLoadoutRequestDto();
            request.Tier = tier;
            var adapter = new CallbackAdapter<PlayerLoadoutDto>(successCallback, failCallback);

            manager.SendSignal("PlayerLoadoutScope", "GetPlayerLoadout",
                               JsonUtility.ToJson(request), adapter.Invoke);
        }

        /// <summary>
        /// Notify server about the trophies being wagered for the session so that it can deduct
        /// from user's trophies count.
        /// </summary>
        /// <param name="wageredDto">The wagered trophies data.</param>
        public static void BeginPVPSession(WageredTrophiesDto wageredDto, Action<bool> successCallback,
                                           Action<FailResponse> failCallback)
        {
            // The callback is checked up front because the adapter lambda calls it
            // unconditionally.
            if (successCallback == null) {
                throw new ArgumentNullException();
            }

            var adapter = new CallbackAdapter<PvPSessionBeginDto>(beginResult => {
                // Only the wagered count is updated from the reply; tier and trophies stay as
                // cached until the session ends.
                s_Cache.m_PvPRank.wageredTrophies = DataCache.EncryptInt("wageredTrophies", beginResult.wageredTrophies);
                successCallback(true);
            }, failCallback);

            manager.SendSignal("PVPSessionScope", "BeginSession",
                               JsonUtility.ToJson(wageredDto), adapter.Invoke);
        }

        /// <summary>
        /// Notify server about the match score and result so that it can update trophy count
        /// and send back the new rank asynchronously via the given success and fail callbacks.
        /// </summary>
        public static void EndPVPSession(PvPSubmitScoreRankDto matchResult, Action<bool> successCallback,
                                         Action<FailResponse> failCallback)
        {
            if (successCallback == null) {
                throw new ArgumentNullException();
            }

            // The whole rank returned by the server replaces the cached rank, with each field
            // encrypted under its own name.
            var adapter = new CallbackAdapter<PvPRankDto>(updateToRank => {
                var encryptPvpRank = new PvPRankDto
                {
                    highestTier = DataCache.EncryptInt("highestTier", updateToRank.highestTier),
                    tier = DataCache.EncryptInt("tier", updateToRank.tier),
                    trophies = DataCache.EncryptInt("trophies", updateToRank.trophies),
                    wageredTrophies = DataCache.EncryptInt("wageredTrophies", updateToRank.wageredTrophies),
                    userName = DataCache.EncryptOther("userName", updateToRank.userName)
                };
                s_Cache.m_PvPRank = encryptPvpRank;

                successCallback(true);
            }, failCallback);


            manager.SendSignal("PVPSessionScope", "EndSession",
                               JsonUtility.ToJson(matchResult), adapter.Invoke);
        }

        /// <summary>
        /// Notify server about if this player quit the game and to disconnect both players
        /// asynchronously via the given success and fail callbacks.
        /// </summary>
        public static void CheckForQuitAndDisconnect(PvPSubmitScoreRankDto quitDto, Action<bool> successCallback,
                                                     Action<FailResponse> failCallback)
        {
            if (successCallback == null) {
                throw new ArgumentNullException();
            }

            // The quit path updates the rank in the same way as EndPVPSession.
            var adapter = new CallbackAdapter<PvPRankDto>(updateToRank => {
                var encryptPvpRank = new PvPRankDto
                {
                    highestTier = DataCache.EncryptInt("highestTier", updateToRank.highestTier),
                    tier = DataCache.EncryptInt("tier", updateToRank.tier),
                    trophies = DataCache.EncryptInt("trophies", updateToRank.trophies),
                    wageredTrophies = DataCache.EncryptInt("wageredTrophies", updateToRank.wageredTrophies),
                    userName = DataCache.EncryptOther("userName", updateToRank.userName)
                };
                s_Cache.m_PvPRank = encryptPvpRank;

                successCallback(true);
            }, failCallback);

            manager.SendSignal("PVPSessionScope", "CheckForQuitAndDisconnect",
                                JsonUtility.ToJson(quitDto), adapter.Invoke);
        }

        /// <summary>
        /// Begins a purchase asynchronously via the given success and fail callbacks.
        /// </summary>
        public static void BeginPurchase(BeginPurchaseRequest request,
                                         Action<BeginPurchaseResponse> successCallback,
                                         Action<FailResponse> failCallback)
        {
            string json = JsonUtility.ToJson(request);
            var adapter = new CallbackAdapter<BeginPurchaseResponse>(successCallback, failCallback);

            // The reserved test product ids go to the test signal, and every other id goes to the
            // real purchase signal.
            string signalName = k_ReservedProductIdList.Contains(request.productId) ?
                k_BeginTestPurchaseSignalName : k_BeginPurchaseSignalName;

            // Each purchase logs its product id and the chosen signal name.
            Debug.LogFormat("RemoteApi.BeginPurchase: {0} => {1}.", request.productId, signalName);

            manager.SendSignal(k_ReceiptValidationScopeName,
                               signalName, json, adapter.Invoke);
        }

        // Constants for product ids reserved for android testing product id verification.
        static readonly List<string> k_ReservedProductIdList = new List<string> {
            "android.test.purchased",
            "android.test.canceled",
            "android.test.refunded",
            "android.test.item_unavailable"
        };

        const string k_ReceiptValidationScopeName = "ReceiptValidationScope";
        const string k_BeginPurchaseSignalName = "BeginPurchase";
        const string k_CancelPurchaseSignalName = "CancelPurchase";
        const string k_ValidateTransactionIdSignalName = "ValidateTransactionId";
        const string k_GiveProductSignalName = "GiveProduct";
        const string k_BeginTestPurchaseSignalName = "BeginTestPurchase";
        const string k_CancelTestPurchaseSignalName = "CancelTestPurchase";

        /// <summary>
        /// Cancels an on-going purchase asynchronously via the given success and fail callbacks.
        /// </summary>
        public static void CancelPurchase(CancelPurchaseRequest request,
                                          Action<CancelPurchaseResponse> successCallback,
                                          Action<FailResponse> failCallback) {
            string json = JsonUtility.ToJson(request);
            var adapter = new CallbackAdapter<CancelPurchaseResponse>(successCallback, failCallback);

            // Cancellation uses the same routing as BeginPurchase, so a test purchase is cancelled
            // through the test signal.
            string signalName = k_ReservedProductIdList.Contains(request.productId) ?
                k_CancelTestPurchaseSignalName : k_CancelPurchaseSignalName;

            manager.SendSignal(k_ReceiptValidationScopeName,
                               signalName, json, adapter.Invoke);
        }

        /// <summary>
        /// Validate the transaction with the given request asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        public static void ValidateTransactionId(ValidateTransactionIdRequest request,
                                                 Action<ValidateTransactionIdResponse> successCallback,
                                                 Action<FailResponse> failCallback) {
            string json = JsonUtility.ToJson(request);

            var adapter = new CallbackAdapter<ValidateTransactionIdResponse>(response =>
                InterceptTransactionValidation(response, successCallback), failCallback);

            manager.SendSignal(k_ReceiptValidationScopeName,
                               k_ValidateTransactionIdSignalName, json, adapter.Invoke);
        }

        /// <summary>
        /// Development signal tester.  Requests a validation as if an iap was made, but without
        /// the subsequent API call to appstore for validation.  Gives player the product of the
        /// given id.
        /// The response is the same as validate transaction response.
        /// Developer/Debug use only.
        /// </summary>
        public static void DevelopmentGiveProduct(GiveProductRequest request,
                                                Action<ValidateTransactionIdResponse> successCallback,
                                                Action<FailResponse> failCallback)
        {
            string json = JsonUtility.ToJson(request);
            var adapter = new SuccessInterceptingCallbackAdapter<ValidateTransactionIdResponse, ValidateTransactionIdResponse>(InterceptTransactionValidation, successCallback, failCallback);
            manager.SendSignal(k_ReceiptValidationScopeName,
                               k_GiveProductSignalName, json, adapter.Invoke);
        }

        static void InterceptTransactionValidation(ValidateTransactionIdResponse response,
            Action<ValidateTransactionIdResponse> callback)
        {
            // The whole currency store is replaced with the server's dictionary, so currencies
            // missing from the response are dropped from the cache.
            cache.m_currencyStore = DataCache.EncryptDictionary(response.currencyDict.ToDictionary());
            // The callback is optional here, unlike in most methods.
            if (callback == null) return;
            callback(response);
        }

        /// <summary>
        /// Deletes the saved data on server asynchronously via the given success and fail callbacks.
        /// </summary>
        public static void DeleteSave(Action<SaveDataDto> successCallback, Action<FailResponse> failCallback) {
            var adapter = new CallbackAdapter<SaveDataDto>(successCallback, failCallback);
            manager.SendSignal("SaveDataScope", "DeleteSaveData", "", adapter.Invoke);
        }

        /// <summary>
        /// Stores a key/value pair on server in the game key value store asynchronously via the
        /// given success and fail callbacks.
        /// </summary>
        public static void StoreKeyValue(StoreValueRequest request,
                                         Action<StoreValueResponse> successCallback,
                                         Action<FailResponse> failCallback)
        {
            var json = JsonUtility.ToJson(request);
            // The value is cached, encrypted under its key, before the server replies; a failed
            // store leaves the local value in place.
            cache.gameKeyValueStore[request.key] = DataCache.EncryptOther(request.key, request.value); // cache locally.

            var adapter = new CallbackAdapter<StoreValueResponse>(successCallback, failCallback);
            manager.SendSignal("KeyValueStoreScope", "StoreValue", json, adapter.Invoke);
        }

        /// <summary>
        /// Retrieves a key/value pair from the server store asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        public static void RetrieveKeyValue(RetrieveValueRequest request,
                                            Action<RetrieveValueResponse> successCallback,
                                            Action<FailResponse> failCallback)
        {
            var json = JsonUtility.ToJson(request);
            var adapter = new CallbackAdapter<RetrieveValueResponse>(successCallback, failCallback);
            manager.SendSignal("KeyValueStoreScope", "RetrieveValue", json, adapter.Invoke);
        }

        /// <summary>
        /// Retrieves multiple key/value pair from the server store asynchronously via the given
        /// success and fail callbacks.
        /// </summary>
        public static void RetrieveMultipleValues(RetrieveMultipleValuesRequest request,
                                                  Action<RetrieveMultipleValuesResponse> successCallback,
                                                  Action<FailResponse> failCallback)
        {
            var json = JsonUtility.ToJson(request);
            // The full request JSON is written to the Unity log.
            Debug.LogFormat("RetrieveMultipleValues: request json = \"{0}\".", json);

            var adapter = new CallbackAdapter<RetrieveMultipleValuesResponse>(successCallback,
                                                                              failCallback);

            manager.SendSignal("KeyValueStoreScope", "RetrieveMultipleValues", json,
                               adapter.Invoke);
        }

        /// <summary>
        /// Remove multiple key/value pairs from the server store that begin with the given
        /// prefix.  Will remove all values if prefix is empty string, asynchronously via the
        /// given success and fail callbacks.
        /// </summary>
        public static void RemoveMultipleKeys(RemoveMultipleKeysByPrefixRequest request,
                                              Action<RemoveMultipleKeysResponse> successCallback,
                                              Action<FailResponse> failCallback)
        {
            var json = JsonUtility.ToJson(request);
            var adapter = new CallbackAdapter<RemoveMultipleKeysResponse>(successCallback,
                                                                          failCallback);

            // An empty prefix clears the whole local store, matching the server's remove-all
            // behaviour. A null prefix throws here before anything is sent.
            if (request.prefix.Length == 0) {
                cache.gameKeyValueStore.Clear();
            }
            else {
                var original = cache.gameKeyValueStore;
                // The store is rebuilt without the matching keys instead of removing keys while
                // iterating it, which would invalidate the enumerator.
                var updated = new Dictionary<string, string>(original.Count);

                foreach (var kv in original) {
                    // Matching is ordinal and case-sensitive, so culture rules cannot make
                    // different keys compare equal.
                    if (!kv.Key.StartsWith(request.prefix, StringComparison.Ordinal)) {
                        updated.Add(kv.Key, kv.Value);
                    }
                }

                cache.m_gameKeyValueStore = updated;
            }

            manager.SendSignal("KeyValueStoreScope", "RemoveMultipleKeysByPrefix", json,
                               adapter.Invoke);
        }

        /// <summary>
        /// Send the signal with given data to server asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        /// <param name="gcDto"> Game Center user id dto.</param>
        public static void GameCenterSignIn(SocialSignInRequestDto gcDto,
                                            Action<SocialSignInResponseDto> successCallback,
                                            Action<FailResponse> failCallback)
        {
            if (successCallback == null) {
                throw new ArgumentNullException();
            }
            var adapter = new CallbackAdapter<SocialSignInResponseDto>(successCallback, failCallback);

            manager.SendSignal("SocialProfileScope", "GameCenterSignIn",
                               JsonUtility.ToJson(gcDto), adapter.Invoke);
        }

        /// <summary>
        /// Send the request for google login to server asynchronously via the given success
        /// and fail callbacks.
        /// </summary>
        /// <param name="signInDto">Social sign in request dto.</param>
        public static void GooglePlayGameServiceSignIn(SocialSignInRequestDto signInDto,
                                                       Action<SocialSignInResponseDto> successCallback,
                                                       Action<FailResponse> failCallback)
        {
            if (successCallback == null) {
                throw new ArgumentNullException();
            }
            var adapter = new CallbackAdapter<SocialSignInResponseDto>(successCallback, failCallback);

            manager.SendSignal("SocialProfileScope", "GooglePlayGameServiceSignIn",
                               JsonUtility.ToJson(signInDto), adapter.Invoke);
        }

        /// <summary>
        /// Testing signal.  Request the given string be sent back in all uppercase,
        /// asynchronously via the given success and fail callbacks.
        /// </summary>
        /// <param name="request">Request holding the string that will be echoed back in uppercase form.</param>
        public static void ObjectTest(ObjectTestRequest request,
                                      Action<ObjectTestResponse> successCallback,
                                      Action<FailResponse> failCallback)
        {
            var adapter = new CallbackAdapter<ObjectTestResponse>(successCallback, failCallback);

            manager.SendSignal("TestScope", "UppercaseEcho",
                               JsonUtility.ToJson(request), adapter.Invoke);
        }

        /// <summary>
        /// Gets the latest server time via the given success and fail callbacks.  This adjusts
        /// the local offset used for all server based date/time calculations.
        /// </summary>
        public static void SyncTimeToServer(Action successCallback, Action<FailResponse> failCallback) {
            // successCallback is called without a null check, so it must be supplied; the offset
            // is set before it runs.
            var adapter = new CallbackAdapter<ServerTimeDto>(x => {
                s_Cache.SetTimeOffset(x.ServerTime);
                successCallback();
            }, failCallback);

            manager.SendSignal("ServerTimeScope", "GetServerTime", "", adapter.Invoke);
        }

        #endregion methods
    }
}
