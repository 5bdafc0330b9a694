/*
 * Lets the client layer step into request callbacks before the caller sees a result. A success
 * interceptor turns the server's parsed response into the client's response type and passes it to
 * the caller's callback, while failures pass through unchanged. Failure interceptors receive each
 * failure together with the original request. The logging variant writes a warning before
 * forwarding the failure to the caller.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace SniperRemote.Client
{
    internal sealed class SuccessInterceptingCallbackAdapter<TServerSuccessResponse, TClientSuccessResponse>
        : CallbackAdapter<TServerSuccessResponse>
    {
        /// <summary>
        /// The interceptor is handed the caller's callback rather than returning a value, so it
        /// alone decides when and whether that callback runs. The base constructor's null check
        /// sees only the wrapping lambda.
        /// </summary>
        public SuccessInterceptingCallbackAdapter(
            Action<TServerSuccessResponse, Action<TClientSuccessResponse>> successInterceptor,
            Action<TClientSuccessResponse> successCallback,
            Action<FailResponse> failCallback)
            : base((response => successInterceptor(response, successCallback)), failCallback) { }
    }

    internal abstract class FailureInterceptor<TRequest>
    {
        protected TRequest m_request;
        protected Action<FailResponse> m_clientFailCallback;

        public abstract void OnFail(FailResponse failResponse);

        public FailureInterceptor(TRequest request, Action<FailResponse> clientFailCallback)
        {
            m_request = request;
            m_clientFailCallback = clientFailCallback;
        }
    }

    internal class FailureLoggingInterceptor<TRequest> : FailureInterceptor<TRequest>
    {
        /// <summary>
        /// Supplied by the creator and printed with each failure; it may be null.
        /// </summary>
        private StackTrace m_stackTrace;

        public FailureLoggingInterceptor(TRequest request, Action<FailResponse> clientFailCallback, StackTrace stackTrace)
            : base(request, clientFailCallback)
        {
            m_stackTrace = stackTrace;
        }

        public override void OnFail(FailResponse failResponse)
        {
            // The request is shown through its ToString, and a null stack trace prints as empty
            // text.
            UnityEngine.Debug.LogWarningFormat("Request failed: {0}\nResponse: {1} {2}\nRequest stack trace: {3}",
                m_request.ToString(), failResponse.code, failResponse.message, m_stackTrace?.ToString());
            // Forwarding comes after logging. With no client callback, the failure is only logged.
            m_clientFailCallback?.Invoke(failResponse);
        }
    }
}
