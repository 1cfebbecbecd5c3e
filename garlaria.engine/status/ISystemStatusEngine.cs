/*
 * Start-stop contract that reports whether an upgrade is available and drives installing, updating
 * and restart notifications.
 */
namespace garlaria.engine.status
{
    public interface ISystemStatusEngine
    {
        bool IsUpgradeAvailable { get; }
        
        void Start();

        void Stop();
        
        void InstallUpdates();
        
        void Updating();
        
        void Restarting();
    }
}
