/*
 * Accepts TCP clients on port 5222 from any local address and runs each connection as its own
 * XMPPStream on a background thread. Streams find each other through oStreams, which is guarded by
 * locking on itself. Shutdown stops accepting new clients and closes every listed connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CylaTia.Services.XMPP
{
	public class XMPPService
	{
		internal List<XMPPStream> oStreams = new List<XMPPStream>();
		private TcpListener oListener;

		public void Start()
		{
			oListener = new TcpListener(IPAddress.Any, 5222);
			oListener.Start();
			XMPPStream.LogActivity("XMPPService::Start", null, "port 5222", null);
			new Thread(Listen) { IsBackground = true }.Start();
		}

		private void Listen()
		{
			// The local copy lets the exception filter tell a failure caused by Shutdown, which
			// has already set oListener to null, from any other failure, so only the latter is
			// logged.
			TcpListener oSocket = oListener;
			try
			{
				while (true)
				{
					var oStream = new XMPPStream(this, oSocket.AcceptTcpClient());
					lock (oStreams)
					{
						oStreams.Add(oStream);
					}
					new Thread(oStream.Run) { IsBackground = true }.Start();
				}
			}
			catch (Exception oException) when (oSocket == oListener)
			{
				XMPPStream.LogActivity("XMPPService::Listen", null, "", oException);
			}
		}

		public void Shutdown()
		{
			oListener.Stop();
			oListener = null;
			lock (oStreams)
			{
				oStreams.ForEach(o => o.Close());
			}
			XMPPStream.LogActivity("XMPPService::Shutdown", null, "", null);
		}
	}
}
