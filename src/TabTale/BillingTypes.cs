namespace TabTale
{
    /// <summary>
    /// Errors reported by the billing service.
    /// </summary>
    public enum BillerErrors
    {
        /// <summary>
        /// Zero is NO_ERROR, so a default value reports success; UNKNOWN is the catch-all for
        /// errors not listed here.
        /// </summary>
        NO_ERROR = 0,
        PURCHASING_UNAVAILABLE = 1,
        ATTEMPTING_TO_PURCHASE_PRODUCT_WITH_SAME_RECEIPT = 2,
        PAYMENT_DECLINED = 3,
        PRODUCT_UNAVAILABLE = 4,
        REMOTE_VALIDATION_FAILED = 5,
        APP_NOT_KNOWN = 6,
        NO_PRODUCTS_AVAILABLE = 7,
        UNKNOWN = 8,
    }

    /// <summary>
    /// The result of an in-app purchase.
    /// </summary>
    public enum PurchaseIAPResultCode
    {
        /// <summary>
        /// Zero is Success, so an unset result reads as a successful purchase; Cancelled is kept
        /// apart from Failed, so a user backing out can be handled differently from an error.
        /// </summary>
        Success = 0,
        Cancelled = 1,
        Failed = 2,
    }

    /// <summary>
    /// The result of a subscription query.
    /// </summary>
    public enum SubscriptionItemInfoResult
    {
        /// <summary>
        /// A three-state result rather than a bool, because some stores cannot answer the query at
        /// all.
        /// </summary>
        True = 0,
        False = 1,
        Unsupported = 2,
    }
}
