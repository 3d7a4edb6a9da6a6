/*
 * Gives callers a photo as a stream, either picked from the gallery or taken with the camera,
 * through the media plugin. Both public methods share one lazy initialization flag on the
 * singleton instance. Both check camera and storage permissions first and return null when either
 * is refused or no photo comes back. Taking a photo falls back to picking when the device has no
 * usable camera. Every exception goes to AsyncErrorHandler and is then rethrown.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using TALDEVAN.Tools;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace TALDEVAN.Services
{
	public class MediaService
	{
		#region Fields

		/// <summary>
		/// Set after the first plugin Initialize call by either public method, so later calls skip
		/// that step.
		/// </summary>
		private bool _isInitialized;

		#endregion

		#region Properties

		private static MediaService _instance;
		public static MediaService Instance
		{
			get => _instance ?? (_instance = new MediaService());
		}

		public bool IsTakePhotoSupported
		{
			// True only when a camera is present and the plugin reports that photo capture is
			// supported.
			get { return CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported; }
		}

		#endregion

		public async Task<Stream> PickPhotoAsync()
		{
			try
			{
				if (!_isInitialized)
				{
					await CrossMedia.Current.Initialize();
					_isInitialized = true;
				}

				if(await CheckCameraAndStoragePermissions() == false)
				{
					return null;
				}

				using (var mediaFile = await CrossMedia.Current.PickPhotoAsync(
					new PickMediaOptions
					{
						PhotoSize = PhotoSize.Medium
					}))
				{
					return mediaFile?.GetStream();
				}
			}
			catch (Exception exception)
			{
				AsyncErrorHandler.HandleException(exception);

				throw;
			}
		}

		public async Task<Stream> TakePhotoAsync(string directoryName)
		{
			try
			{
				if (!_isInitialized)
				{
					await TaskHelper.RunOnMainThread(async () => await CrossMedia.Current.Initialize());
					_isInitialized = true;
				}

				if (!Directory.Exists(Path.Combine(FileSystem.AppDataDirectory, directoryName)))
				{
					Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, directoryName));
				}

				if (!IsTakePhotoSupported)
				{
					// Without a usable camera this becomes a gallery pick, which repeats the
					// initialization check and the permission check.
					return await PickPhotoAsync();
				}
				else
				{
					if (await CheckCameraAndStoragePermissions() == false)
					{
						return null;
					}

					using (var mediaFile = await CrossMedia.Current.TakePhotoAsync(
						new StoreCameraMediaOptions
						{
							PhotoSize = PhotoSize.Medium,
						}))
					{
						if (mediaFile == null)
						{
							return null;
						}

						// The photo is copied into memory so that the plugin's file can be deleted
						// while the returned stream still holds the image.
						var memoryStream = new MemoryStream();
						using(var fileStream = mediaFile.GetStream())
						{
							fileStream.Position = 0;
							await fileStream.CopyToAsync(memoryStream);
							
							// Delete source if in tmp
							if(File.Exists(mediaFile.Path))
								File.Delete(mediaFile.Path);

							mediaFile.Dispose();

							// Rewound so the caller reads from the start, not from the end where
							// the copy stopped.
							memoryStream.Position = 0;
							return memoryStream;
						}
					}
				}
			}
			catch (Exception exception)
			{
				AsyncErrorHandler.HandleException(exception);

				throw;
			}
		}

		private async Task<bool> CheckCameraAndStoragePermissions()
		{
			try
			{
				var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
				var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

				if(Device.RuntimePlatform == Device.iOS)
				{
					await Task.Delay(500);
				}

				// If either permission is missing, both are requested, and the result is true only
				// when both end up Granted.
				if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
				{
					cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
					storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
				}

				return cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted;
			}
			catch (Exception exception)
			{
				AsyncErrorHandler.HandleException(exception);

				throw;
			}
		}
	}
}
