/*
 * On is 0, so default(OnOffToggle) is On, not Off.
 */
namespace Elsavan.Core.Services
{
    public enum OnOffToggle
    {
        On,
        Off
    }
}
