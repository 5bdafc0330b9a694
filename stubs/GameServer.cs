// Stand-in for the game server, which is not rebuilt here: it has no game rules. It holds a user
// id, the init data (name -> JSON text), the replies set per "Scope/Name" and the signals it
// received, and is registered under the url it was created for.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public sealed class GameServer
    {
        const int k_NoReplyCode = 404;

        static readonly Dictionary<string, GameServer> s_Servers = new Dictionary<string, GameServer>();

        readonly Dictionary<string, KeyValuePair<int, string>> m_Replies = new Dictionary<string, KeyValuePair<int, string>>();

        public readonly string UserId;
        public readonly Dictionary<string, string> InitData = new Dictionary<string, string>();
        /// <summary>
        /// Every signal received, in order: "Scope/Name" and its JSON body.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Registers the new server under the url, in place of any server registered there before.
        /// </summary>
        public GameServer(string url, string userId)
        {
            UserId = userId;
            s_Servers[url] = this;
        }

        public static GameServer Find(string url)
        {
            GameServer server;
            s_Servers.TryGetValue(url, out server);
            return server;
        }

        /// <summary>
        /// Reads { "userId": ..., "initData": { name: JSON value }, "replies": { "Scope/Name":
        /// { "code": ..., "body": JSON value } } } from a file.
        /// </summary>
        public static GameServer Load(string url, string path)
        {
            var file = JObject.Parse(File.ReadAllText(path));
            var server = new GameServer(url, (string)file["userId"]);
            foreach (var item in (JObject)file["initData"])
            {
                server.InitData[item.Key] = item.Value.ToString(Formatting.None);
            }
            var replies = (JObject)file["replies"];
            if (replies != null)
            {
                foreach (var reply in replies)
                {
                    server.SetReply(reply.Key, (int)reply.Value["code"], reply.Value["body"].ToString(Formatting.None));
                }
            }
            return server;
        }

        public void SetReply(string signal, int code, string body)
        {
            m_Replies[signal] = new KeyValuePair<int, string>(code, body);
        }

        /// <summary>
        /// Records the signal and answers with the reply set for it: code and body.
        /// </summary>
        public KeyValuePair<int, string> Receive(string scope, string name, string json)
        {
            var signal = scope + "/" + name;
            Received.Add(new KeyValuePair<string, string>(signal, json));
            KeyValuePair<int, string> reply;
            if (m_Replies.TryGetValue(signal, out reply))
            {
                return reply;
            }
            return new KeyValuePair<int, string>(k_NoReplyCode, "No reply for " + signal + ".");
        }
    }
}
