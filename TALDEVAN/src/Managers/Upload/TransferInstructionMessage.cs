/*
 * Describes one upload request: target URL, headers, a JSON or binary payload, a target filename
 * and a priority. The constructor fills default headers from the current language, app build,
 * runtime platform and bearer token, so those services and the token must be ready before
 * construction.
 */
using System;
using System.Collections.Generic;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALDEVAN.Managers.Upload
{
    public class TransferInstructionMessage
    {
        public enum UploadPriority
        {
            Low,
            Mid,
            High
        }

        public TransferInstructionMessage(Guid objectId)
        {
            ObjectId = objectId;
            // Header values are read once here, so a token refreshed later is not in this
            // dictionary unless the Authorization entry is replaced.
            Headers = new Dictionary<string, string>
            {
                { "Content-type", "application/json" },
                { "Accept-Language", LanguageService.Instance.LanguageCode+ " 0.9, en 0.2" },
                { "AppVersion", VersionTracking.CurrentBuild },
                { "Os", Device.RuntimePlatform },
                { "Authorization", "Bearer "+ CommunicationService.Instance.BearerToken.access_token }
            };
        }

        public Guid ObjectId { get; }

        public string Url { get; set; }
        public Dictionary<string, string> Headers { get; }
        public string JsonLoad { get; set; }
        public byte[] BinaryLoad { get; set; }
        /// <summary>
        /// Any non-null BinaryLoad, even an empty array, makes this a binary upload.
        /// </summary>
        public bool IsBinaryUpload => BinaryLoad != null;
        public string TargetFilename { get; set; }
        public UploadPriority Priority { get; set; }
    }
}
