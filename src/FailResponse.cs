/*
 * Carries the failing status code and the raw response body, which CallbackAdapter supplies for
 * non-200 results.
 */
namespace SniperRemote.Client
{
    public sealed class FailResponse
    {
        public readonly int code;
        public readonly string message;

        internal FailResponse(int code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
