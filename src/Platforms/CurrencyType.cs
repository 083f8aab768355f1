namespace Platforms {

    /// <summary>
    /// Virtual currencies are sold by the game server, real money by a platform store.
    /// </summary>
    public enum CurrencyType {
        Virtual,
        Real
    }
}
