namespace Brivenex.QDF.IDAL
{
    /// <summary>
    /// Called the transaction operating interfaces need to be packaged in a transaction submitted the operation.
    /// </summary>
    public interface ITranRepository : IRepository
    {
        /// <summary>
        /// Runs the queued writes in one transaction and clears the queue; returns null if nothing
        /// was queued.
        /// </summary>
        object SubmitChange();
    }
}
