/*
 * Declares an empty interface with no members.
 */
namespace Elsavan.Interfaces
{
    public interface IElsavanService
    {
    }
}
