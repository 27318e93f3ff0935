using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PELTAFEN.Service.Interfaces;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Tests
{
    // Records the files the service asks to delete.
    public class FakeDirectory : IDirectoryManager
    {
        public List<string> Deleted = new List<string>();

        public bool DeleteFile(string tournamentId, string fullFileName)
        {
            // Each deletion is kept as "tournamentId/fullFileName" and always reported as done.
            Deleted.Add(tournamentId + "/" + fullFileName);
            return true;
        }

        /// <summary>
        /// Saving stores nothing: the synchronous form returns null and the asynchronous form
        /// returns an empty path.
        /// </summary>
        public string SaveFile(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken)) => null;
        public Task<string> SaveFileAsync(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken)) => Task.FromResult("");
        public string GetFilePath(string tournamentId, string fullFileName) => null;
        public Task<bool> DeleteFileAsync(string tournamentId, string fullFileName) => Task.FromResult(DeleteFile(tournamentId, fullFileName));
        public void ShowDocument(string fullPath) { }
        public Task ClearExpiredDocumentsAsync() => Task.CompletedTask;
    }

    // Records the alerts shown; IsNetworkAvailable is off unless a test turns it on.
    public class FakeAppDetails : IAppDetails
    {
        public List<string> Alerts = new List<string>();
        /// <summary>
        /// Joined as "title: message", the form tests compare against, such as "Error: The server
        /// is busy, please try again.".
        /// </summary>
        public void ShowAlert(string title, string message) => Alerts.Add(title + ": " + message);
        public void ShowLoading() { }
        public void ShowLoading(bool showNetworkActivityIndicator) { }
        public void ShowLoading(string message) { }
        public void ShowLoading(string message, bool showNetworkActivityIndicator) { }
        public void DismissLoading() { }
        /// <summary>
        /// Returns a new empty DeviceInfo on every call, whatever refresh is.
        /// </summary>
        public DeviceInfo DeviceInfo(bool refresh = false) => new DeviceInfo();
        public string AppVersionNumber => "1.0";
        public string DeviceStoreId { get; set; }
        public string LastRegistered { get; set; }
        public string FirebaseToken { get; set; }
        public string PushDeviceToken { get; set; }
        public bool IsNetworkAvailable { get; set; }
        public bool NetworkActivityIndicatorVisible { get; set; }
    }
}
