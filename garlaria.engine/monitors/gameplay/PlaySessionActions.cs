/*
 * Actions a play session message can carry, from opening through submission.
 */
namespace garlaria.engine.monitors.gameplay
{
    public enum PlaySessionActions
    {
        Opened,
        Updated,
        Closed,
        Submitted,
        Ignored,
        Error,
        Invalid,
        Submitting
    }
}
