/*
 * Saves, finds, opens and removes tournament documents under the app's external Downloads folder,
 * with one subfolder per tournament id. Each path is built from that base plus the id and the file
 * name, and IsWithin checks that the result stays inside the base before any save or delete.
 * SaveFileAsync and GetFilePath report through strings: an empty string means success for the save
 * and "not found" for the lookup. ClearExpiredDocumentsAsync links the files to
 * MobileTournamentDocument rows in the local database and removes both once a download is older
 * than six months. The context is the current activity, looked up on each use.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;

using Java.IO;
using PELTAFEN.Service.Interfaces;
using Android.Widget;
using Plugin.CurrentActivity;
using File = Java.IO.File;

namespace PELTAFEN.Android.Helpers
{
	public class DirectoryManager : IDirectoryManager
	{
		private Context ctx 
		{
			get {
				return CrossCurrentActivity.Current.Activity;
			}
		}

		public DirectoryManager()
		{
		}

		/// <summary>
		/// Normalizes both paths and strips trailing separators, then accepts the path only when it
		/// equals the base or continues it after a separator. Example: base "/a/b" with path
		/// "/a/bc" fails, because "/a/bc" neither equals "/a/b" nor starts with "/a/b/";
		/// "/a/b/../c" resolves to "/a/c" and also fails.
		/// </summary>
		private static bool IsWithin(string basePath, string path)
		{
			var root = System.IO.Path.GetFullPath(basePath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
			var full = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
			return full == root || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
		}

		[Obsolete("This method is not used for Android")]
        public string SaveFile(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken))
		{
            return "";
		}

        /// <summary>
        /// Returns string.Empty on success and an error message otherwise, so callers test the
        /// string instead of catching exceptions.
        /// </summary>
        public async Task<string> SaveFileAsync(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken))
		{
            // Create the directory if it doesn't already exist.            
            var downloads = ctx.GetExternalFilesDir (global::Android.OS.Environment.DirectoryDownloads); 
			File dir = new File(downloads, tournamentId);
			var targetPath = System.IO.Path.Combine(dir.AbsolutePath, fullFileName);
			// Rejects a tournament id that leaves Downloads, a file name that leaves the
			// tournament folder, and a file name that resolves to the folder itself, such as "" or
			// ".".
			if (!IsWithin(downloads.AbsolutePath, dir.AbsolutePath) || !IsWithin(dir.AbsolutePath, targetPath)
				|| System.IO.Path.GetFullPath(targetPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) == System.IO.Path.GetFullPath(dir.AbsolutePath).TrimEnd(System.IO.Path.DirectorySeparatorChar))
			{
				return "Error Saving File";
			}
			if (!dir.Exists())
			{
				// Creates only the tournament folder and does not check the result, so a failure
				// shows up when the FileStream is opened below.
				dir.Mkdir ();
			}

            FileStream fileStream = null;
            try
            {
                using (var strm = await fileContent.ReadAsStreamAsync())
                {
                    // FileMode.Create overwrites any file of the same name, and FileShare.None
                    // blocks other opens during the copy.
                    fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None);
                    // Copies in 4096-byte chunks and honors the token. A cancellation throws,
                    // lands in the general catch and returns "Error Saving File".
                    await strm.CopyToAsync(fileStream, 4096, cancellationToken);
                    fileStream.Close();
                    return string.Empty;
                } 
            }
			catch (System.IO.IOException ex)
			{								
				// The file stream sits outside the using block, so it has to be closed by hand on
				// failure.
				if (fileStream != null)
				{
					fileStream.Close();
				}
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				// IO failures return the exception's own message; every other failure returns the
				// generic text.
				return ex.Message;
			}
			catch (Exception ex)
			{				
				if (fileStream != null)
				{
					fileStream.Close();
				}
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);		
                return "Error Saving File";
			}
		}

		/// <summary>
		/// Returns the full path only when a listed entry equals the name exactly (case-sensitive);
		/// otherwise it returns an empty string.
		/// </summary>
		public string GetFilePath(string tournamentId, string fullFileName)
		{
			// Open the directory for this tournament if it exists.
            var tourneyBase = ctx.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads);            
            File dir = new File(tourneyBase, tournamentId);

			if (tourneyBase != null && !IsWithin(tourneyBase.AbsolutePath, dir.AbsolutePath))
			{
				return string.Empty;
			}

			if (dir.Exists())
			{
				String[] fileList = dir.List ();
				foreach (var file in fileList)
				{
					if (fullFileName == file)
					{
						return System.IO.Path.Combine (dir.AbsolutePath, file);
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Removes one file by exact name and returns true whenever the tournament folder exists,
		/// even if no file matched. It returns false when the folder is missing, lies outside
		/// Downloads, or an exception occurs.
		/// </summary>
		public bool DeleteFile(string tournamentId, string fullFileName)
		{
			try
			{
                var tourneyBase = ctx.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads);
                File dir = new File(tourneyBase, tournamentId);

				if (!IsWithin(tourneyBase.AbsolutePath, dir.AbsolutePath))
				{
					return false;
				}

				if (dir.Exists())
				{
					File[] fileList = dir.ListFiles ();

					int deleteNum = 0;
					int count = fileList.Length;
					foreach (var file in fileList)
					{
						if (fullFileName == file.Name)
						{
							deleteNum++;
							file.Delete ();
							break;
						}
					}
					// Removes the folder when the deleted file was its only entry (1 == 1) or when
					// the folder was already empty (0 == 0). With three files and one match, 1 !=
					// 3 and the folder stays.
					if (deleteNum == count)
					{
						dir.Delete ();
					}
					return true;
				} 
				return false;
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);	
				return false;
			}
		}

        /// <summary>
        /// Same logic as DeleteFile, except that the folder is listed asynchronously.
        /// </summary>
        public async Task<bool> DeleteFileAsync(string tournamentId, string fullFileName)
        {
            try
            {
                var tourneyBase = ctx.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads);
                File dir = new File(tourneyBase, tournamentId);

                if (!IsWithin(tourneyBase.AbsolutePath, dir.AbsolutePath))
                {
                    return false;
                }

                if (dir.Exists())
                {
                    File[] fileList = await dir.ListFilesAsync();

                    int deleteNum = 0;
                    int count = fileList.Length;
                    foreach (var file in fileList)
                    {
                        if (fullFileName == file.Name)
                        {
                            deleteNum++;
                            file.Delete();
                            break;
                        }
                    }
                    if (deleteNum == count)
                    {
                        dir.Delete();
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

		public void ShowDocument (string fullPath)
		{			
			try
			{
				// Need to determine file type
				var extension = System.IO.Path.GetExtension (fullPath).ToLower();
				String type = "";
				switch (extension) {
				case ".txt":
					type = "text/plain";
					break;
				case ".doc":
				case ".docx":
					type = "application/msword";
					break;
				case ".pdf":
					type = "application/pdf";
					break;
				case ".xls":
				case ".xlsx":
					type = "application/vnd.ms-excel";
					break;
				case ".jpg":
				case ".jpeg":
					type = "image/jpeg";
					break;	
				case ".png":
					type = "image/png";
					break;
				default:
					type = "*/*";
					break;
				}

				File doc = new File (fullPath);
				doc.SetReadable (true);
				global::Android.Net.Uri fileUri = global::Android.Net.Uri.FromFile (doc);
				Intent intent = new Intent(global::Android.Content.Intent.ActionView);
				intent.SetDataAndType(fileUri, type);
				// NewTask launches the viewer as a separate task.
				intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
				try
				{
					// StartActivity throws when no installed app handles the type; this inner
					// catch logs the error and shows a toast instead.
					ctx.StartActivity(intent);
				}
				catch (Exception ex)
				{
					Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
					Toast.MakeText (ctx, "Unable to load document.", ToastLength.Short).Show ();
				}
			}
			catch (System.IO.IOException ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);	
				Toast.MakeText (ctx, "Unable to load document.", ToastLength.Short).Show ();
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);	
				Toast.MakeText (ctx, "Unable to load document.", ToastLength.Short).Show ();
			}
		}

		/// <summary>
		/// Loads every row and, for each row past the cutoff, deletes its file first and then the
		/// row. The DeleteFile result is ignored, so the row goes even when no file was found. Any
		/// exception ends the sweep and is logged.
		/// </summary>
		public async Task ClearExpiredDocumentsAsync()
		{
			try
			{
				var docs = await MainApplication.Current.Manager.Connection.Table<PELTAFEN.Shared.DataObjects.MobileTournamentDocument>().ToListAsync ();
				if (docs != null)
				{
					foreach (var doc in docs)
					{
						// Remove anything from local database that was downloaded more than 6 months ago.
						var date = System.DateTime.UtcNow.AddMonths (-6);
						if (doc.DownloadDate < date)
						{
							// The name is FileName followed by FileExt, so "rules" and ".pdf" give
							// "rules.pdf", which must match the stored file name exactly.
							DeleteFile (doc.TournamentId.ToString (), string.Format ("{0}{1}", doc.FileName, doc.FileExt));
							await MainApplication.Current.Manager.Connection.DeleteAsync(doc);
						}
					}
				}
			}
			catch (Exception ex)
			{
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			}
		}
	}
}
