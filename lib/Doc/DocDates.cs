using System;
using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace VELVITO.Library.Doc
{
    public static class DocDateVATCanUpdate
    {
        /// <summary>
        /// Gets a value indicating whether the document's VAT date may be moved to the date: the
        /// document is open and was created on or before that day.
        /// </summary>
        public static async Task<bool> ExecuteAsync(int idDoc, DateTime date)
        {
            return await Db.FirstAsync<int>("SELECT COUNT(*) FROM OrderOut WHERE IDDoc = @idDoc AND IDState = 0 AND date(CreateTime) <= date(@date)", new { idDoc, date }) > 0;
        }
    }

    public static class DocDateUpdate
    {
        /// <summary>
        /// Writes the document's date of the type (10010 VAT date, 10020 due date).
        /// </summary>
        public static Task ExecuteAsync(int idDoc, int idDocDateType, DateTime date)
        {
            return Db.ExecuteAsync("INSERT INTO DocDate (IDDoc, IDDocDateType, Date) VALUES (@idDoc, @idDocDateType, @date)"
                + " ON CONFLICT (IDDoc, IDDocDateType) DO UPDATE SET Date = excluded.Date", new { idDoc, idDocDateType, date });
        }
    }
}
