using System.IO;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine.messaging;
using garlaria.engine.scanning;

namespace garlaria.engine.web.screenshots
{
    public class ScreenshotController : WebApiController
    {
        [Route(HttpVerbs.Get, "/screenshots")]
        public async Task GetScreenshot()
        {
            var filePath = Request.QueryString["file"];

            if (filePath == null || !File.Exists(filePath))
            {
                throw HttpException.NotFound(filePath);
            }
            using (var outputStream = HttpContext.OpenResponseStream())
            {
                var file = new FileInfo(filePath);
                var buffer = File.ReadAllBytes(filePath);
                var extension = file.Extension.TrimStart('.');
                Response.ContentType = extension == "jpg" ? "image/jpeg": "image/" + extension;
                await outputStream.WriteAsync(buffer, 0, buffer.Length);
            }
        }
    }
}
