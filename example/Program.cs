// Plays the game's part: loads the game server stand-in from stubs/server.json (or from the file
// given as the first argument), connects, prints values as the cache decodes them, stores a value,
// adds currency and disconnects. Run it from the repository root.
using System;
using System.Collections.Generic;
using SniperRemote.Client;
using SniperRemote.Dtos.KeyValueStore;
using Stubs;

const string k_Url = "local://game-server";
GameServer.Load(k_Url, args.Length > 0 ? args[0] : "stubs/server.json");

Action<FailResponse> printFailure = fail => Console.WriteLine("failed: {0} {1}", fail.code, fail.message);

RemoteApi.ConnectAnonymous(k_Url, "example-device", userId => {
    var cache = RemoteApi.cache;
    Console.WriteLine("user id: {0}", userId);
    Console.WriteLine("xp: {0}, tier: {1}, medals: {2}", cache.xp, cache.tier, cache.medals);
    Console.WriteLine("gold: {0}, tutorialDone: {1}", cache.GetCurrency("gold"), cache.GetGameValue("tutorialDone"));

    RemoteApi.StoreKeyValue(new StoreValueRequest { key = "difficulty", value = "hard" }, stored => { }, printFailure);
    Console.WriteLine("difficulty: {0}", cache.GetGameValue("difficulty"));

    RemoteApi.AddCurrency(new Dictionary<string, int> { { "gold", 50 } },
                          totals => Console.WriteLine("gold after adding 50: {0}", cache.GetCurrency("gold")),
                          printFailure);
}, (code, error) => Console.WriteLine("connect failed: {0} {1}", code, error));

RemoteApi.Disconnect();
