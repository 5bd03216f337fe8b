using Elsavan.Core.Contracts;

namespace Elsavan.Utility.Attributes
{
    /// <summary>
    /// Takes and gives back the tap lock of a page model; TapLockVars is a struct, so the whole
    /// value is written back.
    /// </summary>
    public static class TapLockExtensions
    {
        /// <summary>
        /// True when the lock was free and is now taken by the caller.
        /// </summary>
        public static bool AcquireTapLock(this ITapLock tapLock)
        {
            var vars = tapLock.TapLockVars;
            if (vars.Locked)
                return false;
            vars.Locked = true;
            tapLock.TapLockVars = vars;
            return true;
        }

        public static void ReleaseTapLock(this ITapLock tapLock)
        {
            var vars = tapLock.TapLockVars;
            vars.Locked = false;
            tapLock.TapLockVars = vars;
        }
    }
}
