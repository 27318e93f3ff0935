/*
 * Reports a caught exception to App Center Crashes with three string properties: the method name,
 * the update time in invariant round-trip form and a count. It also reads one cached tournament by
 * id through a helper that DbManager builds anew on each access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        public DateTime UpdatedDate { get; set; }

        private LocalDbManager DbManager
        {
            get { return new LocalDbManager(this); }
        }

        public void CollectCrashData(string method, DateTime updatedDate, int count, Exception exception)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string>
            {
                { "Method", method },
                { "UpdatedDate", updatedDate.ToString("o", CultureInfo.InvariantCulture) },
                { "Count", count.ToString(CultureInfo.InvariantCulture) }
            });
        }

        // Synchronous reads of the local cache.
        private class LocalDbManager
        {
            private readonly Manager instance;

            public LocalDbManager(Manager instance)
            {
                this.instance = instance;
            }

            public Shared.DataObjects.DocDb.Tournament GetTournament(Guid id)
            {
                var key = id.ToString();
                // Blocks the calling thread until the query ends, and gives null when no row has
                // that id.
                return instance.Connection.Table<Shared.DataObjects.DocDb.Tournament>().Where(w => w.Id == key).FirstOrDefaultAsync().Result;
            }
        }
    }
}
