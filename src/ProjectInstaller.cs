/*
 * Installs the XMPP process as a Windows service. The RunInstaller attribute lets installer tools
 * find this class; its constructor calls InitializeComponent, which builds a process installer and
 * a service installer and adds both to Installers so they run during install and uninstall.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.ServiceProcess;

namespace Cylatia.Services.XMPP
{

	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private IContainer components;
		[AccessedThroughProperty("ServiceProcessInstaller1")]
		private ServiceProcessInstaller _ServiceProcessInstaller1;
		internal virtual ServiceProcessInstaller ServiceProcessInstaller1
		{
			get
			{
				return _ServiceProcessInstaller1;
			}
			// Synchronized locks this instance, so concurrent assignments of the installer field
			// are serialized.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ServiceProcessInstaller1 = value;
			}
		}
		
		[AccessedThroughProperty("ServiceInstaller1")]
		private ServiceInstaller _ServiceInstaller1;
		internal virtual ServiceInstaller ServiceInstaller1
		{
			get
			{
				return _ServiceInstaller1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ServiceInstaller1 = value;
			}
		}
		/// <summary>
		/// LocalSystem needs no credentials, which is why Username and Password stay null;
		/// Automatic starts the service at boot.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			ServiceProcessInstaller1 = new ServiceProcessInstaller();
			ServiceInstaller1 = new ServiceInstaller();
			ServiceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			ServiceProcessInstaller1.Password = null;
			ServiceProcessInstaller1.Username = null;
			ServiceInstaller1.DisplayName = "CylaTia Chat Service";
			ServiceInstaller1.ServiceName = "MEXMPPS";
			ServiceInstaller1.Description = "CylaTia Chat Service";
			ServiceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
		        this.ServiceProcessInstaller1,
		        this.ServiceInstaller1});
		}
		
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if ((disposing && components != null))
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		public ProjectInstaller() : base()
		{
			InitializeComponent();
		}
		
	}
}
