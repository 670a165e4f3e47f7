/// <summary>
/// A service created by ServiceManager, which sends it "InitService"; it reports its state through
/// its ModuleStatus.
/// </summary>
public interface IService
{
    void InitService();
    void SetReady();
    void SetStop();
}
