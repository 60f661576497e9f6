using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace BRATEREX.Library.Core
{
    /// <summary>
    /// An object with flags, as an order with its work flag.
    /// </summary>
    public interface IObjectFlag
    {
        int Flag { get; set; }
    }

    /// <summary>
    /// The work flag kept in the low bits of an object's flags (OrderOutWorkFlagFullDialX: 0 none,
    /// 1 waiting, 2 in progress, 4 done).
    /// </summary>
    public static class WorkFlagSupport
    {
        public const int WorkFlagMask = 7;

        /// <summary>
        /// Gets the flags with their work flag replaced by the given one.
        /// </summary>
        public static int SetWorkFlag(int flag, int workFlag)
        {
            return (flag & ~WorkFlagMask) | (workFlag & WorkFlagMask);
        }
    }
}

namespace BRATEREX.Library.BELSADEX.Doc
{
    /// <summary>
    /// The open service orders of a vehicle in a branch: the latest one and all their numbers.
    /// </summary>
    public sealed class OrderOutOpenedForVehicleExists
    {
        public int IDOrderOut { get; private set; } = int.MinValue;

        public string DocNumberText { get; private set; } = string.Empty;

        public bool Exists => IDOrderOut != int.MinValue;

        public static Task<OrderOutOpenedForVehicleExists> ExecuteAsync(int idContactVehicle, int idBranch)
        {
            return Db.FirstAsync<OrderOutOpenedForVehicleExists>(
                "SELECT MAX(IDDoc) AS IDOrderOut, group_concat(DocNumber, ', ') AS DocNumberText FROM OrderOut WHERE IDVehicle = @idContactVehicle AND IDBranch = @idBranch AND IDState = 0",
                new { idContactVehicle, idBranch });
        }
    }
}

namespace BRATEREX.Library.Properties
{
    public static class Resources
    {
        public static string WorkPlan_HasConflictWarning => "The work source is already planned at an overlapping time. The plan was loaded again.";
    }
}

namespace BRATEREX.Library.BELSADEX.Properties
{
    public static class Resources
    {
        public static string OrderOutOpened_ForVehicle_Exists => "The vehicle {0} already has an open service order ({1}). Open it instead of making a new one?";
    }
}
