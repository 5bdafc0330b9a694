// Stand-in for the ShadowNet signal client library (ShadowNet.SignalClient), which cannot be had
// here. It does the client's work in-process and synchronously against the game server stand-in
// (GameServer) registered under the url: every callback runs before the call returns.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Stubs;

namespace ShadowNet.SignalClient
{
    public delegate void ConnectionErrorDelegate(int code, string error);
    public delegate void ConnectionClosedDelegate();
    public delegate void SessionRecoveryBeginDelegate();
    public delegate void SessionRecoveryEndDelegate();
    public delegate void ResponsePendingStartDelegate();
    public delegate void ResponsePendingEndDelegate();

    public enum EAuthenticationMethod
    {
        Anonymous
    }

    /// <summary>
    /// The server stand-in answers every device with its own user id, so nothing is kept.
    /// </summary>
    public sealed class AuthenticationPayload
    {
        public AuthenticationPayload(EAuthenticationMethod method, string id) { }
    }

    public class SignalManager : UnityEngine.MonoBehaviour
    {
        const int k_NotFoundCode = 404;
        const int k_NotConnectedCode = 503;

        GameServer m_Server;

        public bool IsOpen { get { return m_Server != null; } }
        public bool IsClosed { get { return !IsOpen; } }

        public event ConnectionErrorDelegate connectionErrorEvent;
        public event ConnectionClosedDelegate connectionClosedEvent;
        // Nothing recovers a session or waits on a reply in-process, so these are never raised.
#pragma warning disable 0067
        public event SessionRecoveryBeginDelegate sessionRecoveryBeginEvent;
        public event SessionRecoveryEndDelegate sessionRecoveryEndEvent;
        public event ResponsePendingStartDelegate responsePendingBeginEvent;
        public event ResponsePendingEndDelegate responsePendingEndEvent;
#pragma warning restore 0067

        /// <summary>
        /// Returns false, and calls nothing back, for an empty url; otherwise connects to the
        /// server registered under the url and answers with its user id and init data.
        /// </summary>
        public bool Connect(string url, AuthenticationPayload payload,
                            Action<string, Dictionary<string, string>> success, Action<int, string> fail)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            var server = GameServer.Find(url);
            if (server == null)
            {
                var error = "No game server at " + url + ".";
                connectionErrorEvent?.Invoke(k_NotFoundCode, error);
                fail(k_NotFoundCode, error);
                return true;
            }

            m_Server = server;
            success(server.UserId, new Dictionary<string, string>(server.InitData));
            return true;
        }

        public void SendSignal(string scope, string name, string json, Action<int, TimeSpan, string> callback)
        {
            if (m_Server == null)
            {
                var error = "Not connected.";
                connectionErrorEvent?.Invoke(k_NotConnectedCode, error);
                callback(k_NotConnectedCode, TimeSpan.Zero, error);
                return;
            }

            var stopwatch = Stopwatch.StartNew();
            var reply = m_Server.Receive(scope, name, json);
            callback(reply.Key, stopwatch.Elapsed, reply.Value);
        }

        public void Disconnect()
        {
            m_Server = null;
            connectionClosedEvent?.Invoke();
        }
    }
}
