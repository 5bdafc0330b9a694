/*
 * Runs optional callbacks so that any exception they throw is wrapped in a CallbackException and
 * logged through Unity rather than reaching the caller.
 */
using System;
using UnityEngine;

namespace SniperRemote.Client.Internal {
    internal class Utils {
        public static void TryCallback(Action callback, string message=null) {
            // A null callback is skipped silently, so callers can pass optional handlers without
            // checking first.
            if (callback != null) {
                try {
                    callback();
                } catch (Exception e) {
                    // The thrown exception is kept as the inner exception; a null message falls
                    // back to the default text.
                    var exception = new CallbackException(message ?? "Callback threw an exception.\n", e);
                    Debug.LogError(exception);
                }
            }
        }
        public static void TryCallback<T>(Action<T> callback, T callbackParameter, string message=null) {
            if (callback != null) {
                try {
                    callback(callbackParameter);
                } catch (Exception e) {
                    var exception = new CallbackException(message ?? "Callback threw an exception.\n", e);
                    Debug.LogError(exception);
                }
            }
        }
    }
}
