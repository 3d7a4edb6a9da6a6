/*
 * Wraps PCLStorage local storage for the app's file work: signature files per shipment, stream
 * writes, moves, deletes and a one-time move of the cache database. The constructor starts an
 * async setup that records the local storage path and creates the Signatures folder. The path is
 * set before the first await, so it is available as soon as the constructor returns, but the
 * folder may not exist yet. Folder-relative methods go through GetOrCreateFolderAsync, while the
 * path-based ones take full paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static TALDEVAN.Models.EventModel;
using PCLStorage;
using Xamarin.Forms;
using SkiaSharp;

namespace TALDEVAN.Services
{
    public class FileAccessService
    {
        private static FileAccessService _instance;

        public static FileAccessService Instance => _instance ?? (_instance = new FileAccessService());

        public string SignaturesFolderName => "Signatures";

        public string SignaturesPath => $"{DocumentsPath}/{SignaturesFolderName}";
        public string DocumentsPath { get; private set; }

        protected FileAccessService()
        {
            InitAsync();
        }

        private async void InitAsync()
        {
            DocumentsPath = FileSystem.Current.LocalStorage.Path;

            if(await FileSystem.Current.LocalStorage.CheckExistsAsync(SignaturesFolderName) == ExistenceCheckResult.NotFound)
                await FileSystem.Current.LocalStorage.CreateFolderAsync(SignaturesFolderName, CreationCollisionOption.ReplaceExisting);
        }

        /// <summary>
        /// Move the cache database files from their old location to the new one, once
        /// </summary>
        public Task<bool> MoveOldAkavacheDb()
        {
            // Returns true only when files were found in the old folder and moved. It returns
            // false if the marker file already exists, if the old folder is missing or empty, or
            // after an exception, which is also broadcast as ExceptionOccurred.
            return Task.Run(async () =>
            {
                try
                {
                    var oldDbPath = string.Empty;
                    var newDbPath = string.Empty;

                    //get basefolder path
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        oldDbPath = Path.Combine(DocumentsPath, "Caches", "com.dravario.ESPcapture", "BlobCache");
                        newDbPath = Path.Combine(DocumentsPath, "Application Support", "com.dravario.ESPcapture", "BlobCache");

                        await GetOrCreateFolderAsync(Path.Combine("Application Support", "com.dravario.ESPcapture", "BlobCache"));
                    }
                    else
                    {
                        // Outside iOS, the old folder is the cache folder beside local storage,
                        // and the files land directly in local storage.
                        oldDbPath = Path.Combine(DocumentsPath, "..", "cache");
                        newDbPath = Path.Combine(DocumentsPath);
                    }

                    var fileName = "ESPmigrationDone";

                    // The marker file in local storage makes the move run once. It is created only
                    // after a successful move, so a missing or empty old folder, or a failure
                    // midway, leaves the move to be retried on the next call.
                    if (await FileSystem.Current.LocalStorage.CheckExistsAsync(fileName) == ExistenceCheckResult.NotFound)
                    {
                        var baseFolder = await FileSystem.Current.GetFolderFromPathAsync(oldDbPath);

                        if (baseFolder != null)
                        {
                            var files = await baseFolder.GetFilesAsync();

                            if (files.Count > 0)
                            {
                                var foundFiles = await baseFolder.GetFilesAsync();

                                foreach (var file in foundFiles)
                                {
                                    if (file.Name.StartsWith("blob"))
                                    {
                                        //rename the file to reflect the user's blobs
                                        var newFilename = file.Name.Replace("blobs.db", "userblobs.db");

                                        await file.MoveAsync(Path.Combine(newDbPath, newFilename), NameCollisionOption.ReplaceExisting);
                                    }
                                }

                                await FileSystem.Current.LocalStorage.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                                return true;
                            }
                        }

                    }
                    else
                        return false;


                    return false;
                }
                catch (Exception ex)
                {
                    MessagingCenter.Send(new BaseViewModel(), "ExceptionOccurred", ex);

                    return false;
                }
            });
        }

        public async Task<IFolder> GetOrCreateFolderAsync(string relativePath)
        {
            // Paths are relative to local storage. An existing folder is reused and never
            // replaced, because creation happens only when the check reports NotFound.
            if (await FileSystem.Current.LocalStorage.CheckExistsAsync(relativePath) == ExistenceCheckResult.NotFound)
                await FileSystem.Current.LocalStorage.CreateFolderAsync(relativePath, CreationCollisionOption.ReplaceExisting);

            return await FileSystem.Current.LocalStorage.GetFolderAsync(relativePath);
        }

        public async Task<IFile> GetFileAsync(string filePath)
        {
            return await FileSystem.Current.GetFileFromPathAsync(filePath);
        }

        public async Task<string> GetFileNameAsync(string filePath)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(filePath);

            // Returns null when the path does not resolve to a file.
            return file?.Name;
        }

        public async Task<IList<IFile>> GetAllSignaturesFilesAsync(ShipmentDetailModel shipment)
        {
            // Each shipment has its own subfolder under Signatures, named by ShipmentId and
            // created on first access, so a shipment with no signatures yields an empty list.
            var folder = await GetOrCreateFolderAsync($"{SignaturesFolderName}/{shipment.ShipmentId}");

            return await folder.GetFilesAsync();
        }

        public async Task MoveAsync(string fileSourcePath, string fileDestinationPath)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(fileSourcePath);

            // An existing file at the destination is overwritten.
            await file.MoveAsync(fileDestinationPath, NameCollisionOption.ReplaceExisting);
        }

        public async Task WriteStream(Stream sourceStream, string outputFolderName, string outputFilename)
        {
            var folder = await GetOrCreateFolderAsync(outputFolderName);
            
            IFile file = await folder.CreateFileAsync(outputFilename, CreationCollisionOption.ReplaceExisting);

            // Copies from the source stream's current position; the target file was recreated
            // empty above, so no old bytes remain.
            using (Stream outputStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                await sourceStream.CopyToAsync(outputStream);
            }
        }

        public async Task DeleteFileAsync(string filePath)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(filePath);
            await file.DeleteAsync();
        }
    }
}
