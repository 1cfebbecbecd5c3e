/*
 * Contract for user-facing notices about finished or unsubmitted sessions, completed scans,
 * private mode and teardown.
 */
using garlaria.engine.sessions;

namespace garlaria.client.common
{
    public interface ISystemNotification
    {
        void Destroy();
        void SessionComplete(PlaySession session);
        void SessionNotSubmitted(string message);
        void SetPrivateMode(bool isInvisible);
        void DriveScanCompleted(string driveName);
        void ScanCompleted();
    }
}
