/*
 * Returns a screenshot image over HTTP, named by the "file" query value. The file is sent only
 * when it exists and sits directly inside the screenshot directory of some game in the user
 * catalog. Any other request gets a 404, and an accepted file is written whole to the response
 * with an image content type.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine.catalog;
using garlaria.engine.messaging;
using garlaria.engine.scanning;

namespace garlaria.engine.web.screenshots
{
    public class ScreenshotController : WebApiController
    {
        public UserGameCatalog Catalog { get; set; }

        public ScreenshotController()
        {
            Catalog = ServiceContainer.Instance.Resolve<UserGameCatalog>();
        }

        [Route(HttpVerbs.Get, "/screenshots")]
        public async Task GetScreenshot()
        {
            var filePath = Request.QueryString["file"];
            // only the files in a game's screenshot folder, where sessions find their screenshots
            var screenshotFolders = Catalog.Games.Values.Where(g => !string.IsNullOrWhiteSpace(g.ScreenshotDirectory))
                .Select(g => Path.GetFullPath(g.ScreenshotDirectory).TrimEnd(Path.DirectorySeparatorChar));

            // The file's full directory is matched against each folder's full path with its
            // trailing separator removed. For example, folder "C:\Shots\" becomes "C:\Shots", and
            // "C:\Shots\a.png" has directory "C:\Shots", so it is served. A file in a subfolder
            // does not match.
            if (filePath == null || !File.Exists(filePath) || !screenshotFolders.Contains(Path.GetDirectoryName(Path.GetFullPath(filePath))))
            {
                throw HttpException.NotFound(filePath);
            }
            using (var outputStream = HttpContext.OpenResponseStream())
            {
                var file = new FileInfo(filePath);
                var buffer = File.ReadAllBytes(filePath);
                var extension = file.Extension.TrimStart('.');
                // The content type comes from the extension without its dot, so "jpg" maps to
                // "image/jpeg" and "png" to "image/png". The comparison is case-sensitive.
                Response.ContentType = extension == "jpg" ? "image/jpeg": "image/" + extension;
                await outputStream.WriteAsync(buffer, 0, buffer.Length);
            }
        }
    }
}
