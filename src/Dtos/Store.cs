/*
 * Request and response shapes for buying cards, opening packs and the steps of a product purchase:
 * beginning, cancelling, validating a transaction and giving it; the response classes with no
 * fields serialize to "{}".
 */
using System;

namespace SniperRemote.Dtos.Store {
    [Serializable]
    public class BuyCardDto {
        public string cardName;
        public int amount;
    }

    [Serializable]
    public class GetPackRequest {
        public string packType;
    }

    [Serializable]
    public class BeginPurchaseRequest {
        public string productId;
    }

    [Serializable]
    public class CancelPurchaseRequest {
        public string productId;
    }

    [Serializable]
    public class ValidateTransactionIdRequest {
        public string transactionId;
    }

    [Serializable]
    public class GiveProductRequest {
        public string productId;
    }

    /// <summary>
    /// The player's whole currency store after the purchase.
    /// </summary>
    [Serializable]
    public class ValidateTransactionIdResponse {
        /// <summary>
        /// Sent as parallel key and value lists; ToDictionary turns them back into currency name to
        /// amount.
        /// </summary>
        public DictionaryDto<int> currencyDict;
    }

    [Serializable]
    public class CardStoreDto { }

    [Serializable]
    public class GetPackResponse { }

    [Serializable]
    public class GetProductListResponse { }

    [Serializable]
    public class BeginPurchaseResponse { }

    [Serializable]
    public class CancelPurchaseResponse { }
}
