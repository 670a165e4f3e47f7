namespace FENREREN.InAppPurchase
{
    /// <summary>
    /// The app store of a purchase (the SDK's names), and Google, the name the game matches
    /// against the store catalogue ("google"); it has its own value so ToString gives "Google".
    /// </summary>
    public enum StoreType
    {
        Apple,
        Amazon,
        GooglePlay,
        TStore,
        Default,
        Google
    }
}
