/*
 * Wraps an exception thrown inside a callback; deriving from RemoteApiException lets one catch
 * handle both.
 */
using System;

namespace SniperRemote.Client {
    public class CallbackException : RemoteApiException {
        public CallbackException() { }
        public CallbackException(string message) : base(message) { }
        public CallbackException(string message, Exception inner) : base(message, inner) { }
    }
}
