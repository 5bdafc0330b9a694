/*
 * Routes one response to one of two callbacks by status code. Status 200 parses the JSON body into
 * TData for the success callback. Any other status, including other 2xx codes, wraps the code and
 * raw body in a FailResponse for the failure callback.
 */
using System;
using SniperRemote.Client.Internal;
using UnityEngine;

namespace SniperRemote.Client
{
    internal class CallbackAdapter<TData>
    {
        private readonly Action<TData> m_SuccessCallback;
        private readonly Action<FailResponse> m_FailCallback;

        public CallbackAdapter(Action<TData> successCallback, Action<FailResponse> failCallback)
        {
            // Both callbacks are required; a null for either throws ArgumentNullException before
            // any field is assigned.
            if (successCallback == null) { throw new ArgumentNullException("successCallback"); }
            if (failCallback == null) { throw new ArgumentNullException("failCallback"); }
            m_SuccessCallback = successCallback;
            m_FailCallback = failCallback;
        }

        public void Invoke(int responseCode, TimeSpan responseTime, string json)
        {
            if (responseCode == 200)
            {
                if (m_SuccessCallback != null)
                {
                    // Parsing happens before TryCallback, so an exception from
                    // JsonUtility.FromJson propagates out of Invoke.
                    var data = JsonUtility.FromJson<TData>(json);
                    Utils.TryCallback(m_SuccessCallback, data, null);
                }
            }
            else
            {
                if (m_FailCallback != null)
                {
                    Utils.TryCallback(m_FailCallback, new FailResponse(responseCode, json), null);
                }
            }
        }
    }
}
