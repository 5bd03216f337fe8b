/*
 * Exposes a TapLockVars struct that holds one Locked flag.
 */
namespace Elsavan.Core.Contracts
{
    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }

    /// <summary>
    /// Being a struct, it is returned by value through the property, so set Locked on a local copy
    /// and assign that copy back.
    /// </summary>
    public struct TapLockVars
    {
        public bool Locked;
    }
}
