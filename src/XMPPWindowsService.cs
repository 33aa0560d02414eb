/*
 * Service-control callbacks: each logs the event, then starts or shuts down the static XMPPService
 * instance declared in the class's other part.
 */
using System.ServiceProcess;

namespace Cylatia.Services.XMPP
{
    internal partial class XMPPWindowsService
    {
		
        protected override void OnStart(string[] args)
        {
            CylaTia.Services.XMPP.XMPPStream.LogActivity("Service::OnStart", null, "", null);
            oInstance.Start();
        }
		
        protected override void OnStop()
        {
            CylaTia.Services.XMPP.XMPPStream.LogActivity("Service::OnStop", null, "", null);
            oInstance.Shutdown();
        }
		
    }
}
