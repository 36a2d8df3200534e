namespace Dorderel
{
    /// <summary>
    /// How an ad ended, as reported to the callbacks of IAdManager.
    /// </summary>
    public enum AdResult
    {
        Finished,
        Skipped,
        Failed,
        NotReady
    }
}
