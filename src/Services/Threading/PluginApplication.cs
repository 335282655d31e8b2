using System.Windows;

namespace Evleria.Galrolix.TextureGenerator.Services.Threading
{
    public static class PluginApplication
    {
        static Application application = null;

        public static void Init()
        {
            if (Application.Current == null)
            {
                if (application == null) application = new Application();
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
        }
    }
}
