using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.ComponentModel;

namespace Cylatia.Services.XMPP
{
	
	[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    internal partial class XMPPWindowsService : ServiceBase
	{
		private static CylaTia.Services.XMPP.XMPPService oInstance = new CylaTia.Services.XMPP.XMPPService();

		// The main entry point for the process
		[MTAThread()]
		[DebuggerNonUserCode()]
        public static void Main()
		{
			var ServicesToRun = new ServiceBase[] { new XMPPWindowsService() };
			
			if (Environment.UserInteractive) {
				oInstance.Start();
                while (true) {
					System.Threading.Thread.Sleep(2000);
                }
			}
			else {
                ServiceBase.Run(ServicesToRun);
			}
		}
		
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ServiceName = "CylaTia XMPP Service";
		}


		[DebuggerNonUserCode()]
		public XMPPWindowsService(System.ComponentModel.IContainer container) : this()
		{
			//Required for Windows.Forms Class Composition Designer support
            if (container != null)
            {
				container.Add(this);
			}
		}

		[DebuggerNonUserCode()]
        public XMPPWindowsService()
            : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		
		//Service overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		
	}
}
