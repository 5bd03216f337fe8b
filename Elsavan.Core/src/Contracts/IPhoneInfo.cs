/*
 * Declares read-only phone facts: screen and app dimensions and scale as doubles, plus brand,
 * model, OS, OS version, provider and id as strings.
 */
namespace Elsavan.Core.Contracts
{
    public interface IPhoneInfo
    {
        double ScreenWidth { get; }

        double ScreenHeight { get; }

        double AppWidth { get; }
        
        double AppHeight { get; }

        double Scale { get; }

        string Brand { get; }

        string Model { get; }
        
        string Os { get; }

        string OsVersion { get; }

        string Provider { get; }
        
        string Id { get; }
    }
}
