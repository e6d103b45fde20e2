using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
    public sealed partial class ThisApplication
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider HostItemHost;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider DataHost;
    }

	[System.Runtime.InteropServices.ComVisible(false)]
	[Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
    public sealed partial class ThisApplication : Microsoft.Office.Tools.Outlook.Application, IStartup
	{
    }

    [DebuggerNonUserCode()]
    internal sealed class Globals
    {
        private static ThisApplication _ThisApplication;
        internal static ThisApplication ThisApplication
        {
            get
            {
                return _ThisApplication;
            }
            set
            {
                if ((_ThisApplication == null))
                {
                    _ThisApplication = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }

}
