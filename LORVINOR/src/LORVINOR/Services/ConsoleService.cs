using LORVINOR.Base;

namespace LORVINOR.Services
{
    /// <summary>
    /// The on-device debug console, kept under the object that loads it; the game uses no more of it
    /// than Load.
    /// </summary>
    public class ConsoleService : Singleton<ConsoleService>
    {
    }
}
