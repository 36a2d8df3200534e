namespace Dorderel
{
    /// <summary>
    /// An observer of the messages posted through MessageManager.
    /// </summary>
    public delegate void MessageObserver(Message message);
}
