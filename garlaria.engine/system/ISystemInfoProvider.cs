/*
 * Supplies system information through a single Get call.
 */
using garlaria.engine.data.settings;

namespace garlaria.engine.system
{
    public interface ISystemInfoProvider
    {
        SystemInfo Get();
    }
}
