using System;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Writes a simple work plan (a work requirement without an order), unless its work source is
    /// taken at an overlapping time.
    /// </summary>
    public static class WorkPlanUpdate
    {
        /// <summary>
        /// Writes the plan of the requirement idDoc, both new when int.MinValue; state -1 deletes
        /// them, and the requirement's note is written when asked. Gives back their IDs and whether
        /// the plan conflicts (then nothing is written).
        /// </summary>
        public static async Task<(int idDoc, int idWorkPlan, bool hasConflict)> ExecuteAsync(int idDoc, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName,
            string description, DateTime dateTimeFrom, DateTime dateTimeTill, int idStateWorkPlan, string docNote, bool updateDocNote)
        {
            var args = new
            {
                IDWorkRequirement = idDoc, IDWorkPlan = idWorkPlan, IDState = idStateWorkPlan, IDWorkType = idWorkType, IDWorkSource = idWorkSource, WorkCode = workCode, WorkName = workName,
                Description = description, DateTimeFrom = dateTimeFrom, DateTimeTill = dateTimeTill, Note = docNote, UpdateNote = updateDocNote
            };
            if (await WorkPlan.HasConflictAsync(args))
            {
                return (idDoc, idWorkPlan, true);
            }
            if (idDoc == int.MinValue)
            {
                args = args with { IDWorkRequirement = await Db.InsertAsync("INSERT INTO WorkRequirement (Note) VALUES (@Note)", args) };
            }
            await Db.ExecuteAsync("UPDATE WorkRequirement SET IDState = COALESCE(@IDState, IDState), Note = CASE WHEN @UpdateNote THEN @Note ELSE Note END WHERE IDWorkRequirement = @IDWorkRequirement", args);
            return (args.IDWorkRequirement, await WorkPlan.WriteAsync(args, idWorkPlan), false);
        }
    }
}
