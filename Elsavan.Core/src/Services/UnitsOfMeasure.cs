namespace Elsavan.Core.Services
{
    /// <summary>
    /// Three measurement systems; Imperial is 0, so the default value is Imperial.
    /// </summary>
    public enum UnitsOfMeasure
    {
        Imperial,
        ImperialUK,
        Metric
    }
}
