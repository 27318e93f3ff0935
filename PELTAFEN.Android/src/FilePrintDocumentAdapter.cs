/*
 * Hands an existing file on disk to Android's print framework unchanged. OnLayout describes it as
 * a document with no page count set. OnWrite then copies the file's bytes into the descriptor the
 * print system supplies. The whole file is written regardless of the requested page ranges, and
 * AllPages is reported.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Print;
using Android.Util;
using Java.IO;

namespace PELTAFEN.Android
{
    public class FilePrintDocumentAdapter : PrintDocumentAdapter
    {
        private readonly string _fileName;
        private readonly string _filePath;

        public FilePrintDocumentAdapter(string fileName, string filePath)
        {
            _fileName = fileName;
            _filePath = filePath;
        }       

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes,
            CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            // A cancelled layout is reported as cancelled and never finishes with document info.
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }
            var builder = new PrintDocumentInfo.Builder(_fileName).SetContentType(PrintContentType.Document);
            var info = builder.Build();
            // True tells the print system the content has changed, so it requests a write.
            callback.OnLayoutFinished(info, true);
        }

        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination,
            CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            try
            {
                using (InputStream input = new FileInputStream(_filePath))
                {
                    using (OutputStream output = new FileOutputStream(destination.FileDescriptor))
                    {
                        var buf = new byte[1024];
                        int bytesRead;

                        // Copies in 1024-byte chunks until Read returns no more bytes. For
                        // example, a 2500-byte file takes writes of 1024, 1024 and 452.
                        while ((bytesRead = input.Read(buf)) > 0)
                            output.Write(buf, 0, bytesRead);
                    }
                }

                // Reported only after both streams are closed, so the output is complete.
                callback.OnWriteFinished(new[] { PageRange.AllPages });
            }
            catch (FileNotFoundException ex)
            {
                callback.OnWriteFailed(ex.Message);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is passed to the print system as the
                // exception message.
                callback.OnWriteFailed(ex.Message);
            }
        }
    }
}
