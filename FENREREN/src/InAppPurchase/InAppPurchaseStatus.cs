namespace FENREREN.InAppPurchase
{
    /// <summary>
    /// Purchase status as the server reports it. The upper-case names are those the game reads;
    /// all but CANCELLED stand for the same values as the server's names.
    /// </summary>
    public enum InAppPurchaseStatus
    {
        Created,
        Confirmed,
        Fulfilled,
        Rejected,
        Failed,
        Unknown,
        CANCELLED,
        DELIVERED = Fulfilled,
        PENDING = Created,
        QUEUED = Confirmed,
        REJECTED = Rejected,
        ERROR = Failed
    }
}
