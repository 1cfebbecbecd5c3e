/*
 * Uploads screenshot files through pre-signed URLs obtained from the API and builds Screenshot
 * records pointing at their S3 locations. UploadAsync takes files already chosen for one session,
 * while FindScreenshotsAndUploadAsync picks files from a folder by each session's time window.
 * Both pass through PerformUploadAndAttachToSessionAsync, which uploads files one at a time, drops
 * failures and reports progress, and both send a completion message on the bus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using garlaria.engine.api;
using garlaria.engine.api.sessions;
using garlaria.engine.config;
using garlaria.engine.messaging;
using garlaria.engine.screenshots.events;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace garlaria.engine.screenshots {

	public class ScreenshotUploader
	{
		private static readonly ILogger logger = Log.ForContext<ScreenshotUploader>();

		private readonly IApi _api;
		private readonly string _bucket;
		private IMessageBus _messageBus;

		public ScreenshotUploader(IMessageBus messageBus, IApi api)
		{
			_api = api;
			_messageBus = messageBus;
			// The bucket is read once, when the uploader is built.
			_bucket = Configuration.S3Bucket;
		}

		public async Task<List<Screenshot>> UploadAsync(Session session, List<FileInfo> screenshotFiles)
		{
			var screenshots = new List<Screenshot>();
			// An empty list returns early, and no completion message is sent.
			if (screenshotFiles.Count <= 0) {
				logger.Information("No screenshots to upload for the provided session.");
				return screenshots;
			}
			screenshots = await PerformUploadAndAttachToSessionAsync(screenshotFiles, session.Game.Id, session.User.Id);
			_messageBus.SendMessage(new ScreenshotActionCompleteArgs());
			return screenshots;
		}

		public async Task<List<Session>> FindScreenshotsAndUploadAsync(List<Session> sessions, string screenshotDirectory)
		{
			var files = Directory.EnumerateFiles(screenshotDirectory).Select(f => new FileInfo(f)).ToList();
			var totalSessions = sessions.Count;
			var currentSession = 0;
			foreach (var session in sessions) {
				// A file matches if its last-write or creation time falls inside the session's
				// inclusive start-to-end window, so a file can match several overlapping sessions
				// and be uploaded for each.
				var screenshots = files.Where(f => ((f.LastWriteTime >= session.StartDate) && (f.LastWriteTime <= session.EndDate)) ||
					((f.CreationTime >= session.StartDate) && (f.CreationTime <= session.EndDate))).ToList();
				// Sent before the session's uploads, so the first session reports 0 percent.
				_messageBus.SendMessage(new ScreenshotAttachProgressEventArgs(session.StartDate, currentSession, totalSessions));
				if (screenshots.Count != 0) {
					// Sessions with no matching files keep their existing Screenshots.
					session.Screenshots = await PerformUploadAndAttachToSessionAsync(screenshots, session.Game.Id, session.User.Id);
				}
				currentSession += 1;
			}
			_messageBus.SendMessage(new ScreenshotActionCompleteArgs());
			return sessions;
		}

		private async Task<List<Screenshot>> PerformUploadAndAttachToSessionAsync(List<FileInfo> files, string gameId, string userId)
		{
			var screenshots = new List<Screenshot>();
			var totalScreenshots = files.Count;
			var current = 0;
			foreach (var file in files) {
				// Sent before each upload, so four files report 0, 25, 50 and 75 percent.
				_messageBus.SendMessage(new ScreenshotUploadProgessEventArgs(file.Name, current, totalScreenshots));
				var screenshot = await UploadFileToAWSAsync(file.FullName, gameId, userId);
				// Null marks a failed, already logged upload, so the result can be shorter than
				// the input.
				if (screenshot != null) {
					screenshots.Add(screenshot);
				}
				current += 1;
			}
			logger.Information($"Uploaded {screenshots.Count} screenshots for game '{gameId}' to AWS");
			return screenshots;
		}

		private async Task<Screenshot> UploadFileToAWSAsync(string fileFullName, string gameId, string userId)
		{
			var fileName = Path.GetFileName(fileFullName);

			var key = GetKey(fileName, userId, gameId);
			// Replace changes every occurrence: "screenshots/u1/g1/a.png" becomes
			// "thumbnails/u1/g1/a.png". Only the thumbnail URL is computed here.
			var thumbKey = key.Replace("screenshots/", "thumbnails/");

			var url = GetUrl(_bucket, key);
			var thumbUrl = GetUrl(_bucket, thumbKey);

			try {
				// The file goes to the signed URL, but the returned record uses the locally built
				// key and bucket URL.
				var signedUrlResponse = await _api.GetSignedUrl(userId, gameId, fileName);
				await UploadObject(fileFullName, signedUrlResponse.Url, signedUrlResponse.ContentType);
				return new Screenshot { Id = key, Name = fileName, Url = url, ThumbUrl = thumbUrl };
			}
			catch (System.Exception ex) {
				logger.Error(ex, "Unable to put the screenshot remotely");
			}
			return null;
		}

		private string GetKey(string fileName, string userId, string gameId)
		{
			return $"screenshots/{userId}/{gameId}/{fileName}";
		}

		private string GetUrl(string bucket, string key)
		{
			return $"https://{bucket}.s3.amazonaws.com/{key}";
		}

		public async Task UploadObject(string filePath, string url, string contentType)
		{
			// Each upload opens and disposes its own client and file stream.
			using (var httpClient = new HttpClient())
			using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			using (var streamContent = new StreamContent(fileStream)) {
				streamContent.Headers.Add("Content-Type", contentType);
				var result = await httpClient.PutAsync(url, streamContent);
				// A non-success status throws, and UploadFileToAWSAsync turns that into a null
				// result.
				result.EnsureSuccessStatusCode();
			}
		}
	}
}
