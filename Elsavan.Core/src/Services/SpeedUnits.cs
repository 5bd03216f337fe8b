/*
 * Three speed units; Knots is 0, so the default value is Knots.
 */
namespace Elsavan.Core.Services
{
    public enum SpeedUnits
    {
        Knots,
        Kph,
        Mph
    }
}
