// Stand-in for the VSTO runtime (Microsoft.VisualStudio.Tools.Applications.Runtime) and the
// add-in base class (Microsoft.Office.Tools.Outlook), not the real ones: only the types and
// members the Outlook add-in calls.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    public interface IRuntimeServiceProvider
    {
        object GetService(Type serviceType);
    }

    public interface IHostItemProvider
    {
        object GetHostObject(Type primaryType, string primaryCookie);
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public interface IStartup
    {
        void Initialize();
        void FinishInitialization();
        void InitializeDataBindings();
        void OnShutdown();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The add-in's view of the Outlook application the host hands over by the primary cookie.
    /// </summary>
    public class Application
    {
        private Outlook.Application application;
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public Application(IHostItemProvider hostItemProvider, IRuntimeServiceProvider runtimeServiceProvider, string primaryCookie, object container, string identifier)
        {
            application = (Outlook.Application)hostItemProvider.GetHostObject(typeof(Outlook.Application), primaryCookie);
        }

        public Outlook.Explorers Explorers { get { return application.Explorers; } }
        public Outlook.Inspectors Inspectors { get { return application.Inspectors; } }
        public Outlook.NameSpace Session { get { return application.Session; } }

        public object CreateItem(Outlook.OlItemType ItemType)
        {
            return application.CreateItem(ItemType);
        }

        protected void BeginInit() { }

        protected void EndInit() { }

        protected void OnStartup()
        {
            if (Startup != null)
                Startup(this, EventArgs.Empty);
        }

        public virtual void OnShutdown()
        {
            if (Shutdown != null)
                Shutdown(this, EventArgs.Empty);
        }
    }
}
