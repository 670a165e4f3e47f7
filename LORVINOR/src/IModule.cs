/// <summary>
/// A core module started by CoreManager; it reports its state through its ModuleStatus.
/// </summary>
public interface IModule
{
    void StartModule();
    void SetReady();
    void SetStop();
}
