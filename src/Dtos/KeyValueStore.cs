/*
 * Request and response shapes for storing, reading and removing string values by key, one or many
 * at a time.
 */
using System;
using System.Collections.Generic;

namespace SniperRemote.Dtos.KeyValueStore {
    [Serializable]
    public class StoreValueRequest {
        /// <summary>
        /// Read back by key through cache.GetGameValue, as "a.1" from the init data reads "x".
        /// </summary>
        public string key;
        public string value;
    }

    [Serializable]
    public class RetrieveValueRequest {
        public string key;
    }

    [Serializable]
    public class RetrieveValueResponse {
        public string key;
        public string value;
    }

    [Serializable]
    public class RetrieveMultipleValuesRequest {
        public List<string> keys;
    }

    [Serializable]
    public class RetrieveMultipleValuesResponse {
        public List<RetrieveValueResponse> values;
    }

    /// <summary>
    /// An empty prefix removes every key.
    /// </summary>
    [Serializable]
    public class RemoveMultipleKeysByPrefixRequest {
        public string prefix;
    }

    [Serializable]
    public class StoreValueResponse { }

    [Serializable]
    public class RemoveMultipleKeysResponse { }
}
