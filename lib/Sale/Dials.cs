using AvalancheX.Tools;

namespace VELVITO.Library.Sale
{
    public sealed class WorkSourceDial : Dial<WorkSourceDial, WorkSourceEntry>
    {
    }

    /// <summary>
    /// A work source: a work bay, a mechanic or an outside workshop.
    /// </summary>
    public sealed class WorkSourceEntry : DialEntry
    {
        public int IDWorkSourceType { get; set; } = int.MinValue;

        /// <summary>
        /// Gets or sets the state: -1 for a work source no longer used.
        /// </summary>
        public int IDState { get; set; } = int.MinValue;

        /// <summary>
        /// Gets or sets the types of work (WorkTypeDialX) that the work source does.
        /// </summary>
        public int[] IDWorkTypeList { get; set; } = [];
    }

    public sealed class WorkSourceTypeDial : Dial<WorkSourceTypeDial, WorkSourceTypeEntry>
    {
    }

    /// <summary>
    /// A type of work sources in a tree: in-house (2000) with bays and mechanics, external.
    /// </summary>
    public sealed class WorkSourceTypeEntry : DialEntry
    {
        public int IDParent { get; set; } = int.MinValue;
    }

    public sealed class WorkTypeDial : Dial<WorkTypeDial, WorkTypeEntry>
    {
    }

    /// <summary>
    /// A type of work (tyre fitting, service, inspection).
    /// </summary>
    public sealed class WorkTypeEntry : DialEntry
    {
    }
}
