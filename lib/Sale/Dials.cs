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
