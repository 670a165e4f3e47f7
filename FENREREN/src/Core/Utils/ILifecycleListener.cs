namespace FENREREN.Core.Utils
{
    /// <summary>
    /// Receives the platform's lifecycle stages. Classes marked [LifecycleListener] get one
    /// instance each, made with their public parameterless constructor.
    /// </summary>
    internal interface ILifecycleListener
    {
        void OnAwake();

        void OnStart();

        void OnPlatformStart();

        void OnApplicationPause();

        void OnApplicationResume();

        void OnApplicationQuit();
    }
}
