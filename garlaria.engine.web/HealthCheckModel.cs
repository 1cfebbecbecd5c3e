using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;

namespace garlaria.engine.web
{
    public class HealthCheckModel
    {
        public string health { get; set; }

        public HealthCheckModel()
        {
            health = "ok";
        }
    }
}
