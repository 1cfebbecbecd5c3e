/*
 * A health-check payload whose health property starts as "ok".
 */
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
