/*
 * Base exception for this client's errors; its constructors pass message and inner exception
 * straight to Exception.
 */
using System;

namespace SniperRemote.Client {
    public class RemoteApiException : Exception {
        public RemoteApiException() { }
        public RemoteApiException(string message) : base(message) { }
        public RemoteApiException(string message, Exception inner) : base(message, inner) { }
    }
}
