/*
 * Event data for an application status change: carries the full set of flags now in effect and the
 * flag that changed.
 */
namespace Zalbefen
{
    public sealed class ApplicationStatusChangedArgs
    {
        internal ApplicationStatusChangedArgs(ApplicationStatusFlags currentFlags, ApplicationStatusFlags changedFlag)
        {
            CurrentStatus = currentFlags;
            ChangedStatus = changedFlag;
        }

        public ApplicationStatusFlags CurrentStatus { get; private set; }
        public ApplicationStatusFlags ChangedStatus { get; private set; }
    }
}
