/*
 * Checks the service's installer registration and an address-conversion helper, then runs an
 * end-to-end chat over raw TCP on port 5222. The service's protected OnStart and OnStop are called
 * through reflection. Login and Talk hold the client side of the protocol, writing raw XML and
 * reading until an expected marker arrives.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using Xunit;

namespace Cylatia.Services.XMPP.Tests
{
	public class ServiceTests
	{
		private const string sHeader = "<stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' to='localhost' version='1.0'>";

		[Fact]
		public void InstallerRegistersTheServiceToStartAutomatically()
		{
			// Finds the one type in the service assembly marked RunInstaller(true), whatever its
			// name.
			Type oType = typeof(ProjectInstaller).Assembly.GetTypes().Single(t => t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
			var oInstaller = (System.Configuration.Install.Installer)Activator.CreateInstance(oType);
			ServiceInstaller oService = oInstaller.Installers.OfType<ServiceInstaller>().Single();
			Assert.Equal("MEXMPPS", oService.ServiceName);
			Assert.Equal("CylaTia Chat Service", oService.DisplayName);
			Assert.Equal(ServiceStartMode.Automatic, oService.StartType);
			Assert.Equal(ServiceAccount.LocalSystem, oInstaller.Installers.OfType<ServiceProcessInstaller>().Single().Account);
		}

		[Fact]
		public void ConvertSystemSMTPToEMailAddressStripsTheBrackets()
		{
			Assert.Equal("john.doe@example.com", XMPPUtility.ConvertSystemSMTPToEMailAddress("[SMTP:john.doe@example.com]"));
		}

		[Fact]
		public void ServiceRelaysChatBetweenLoggedInClients()
		{
			string sLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMPPService.log");
			// Removing the old log makes the final assertions see only entries written by this
			// run.
			File.Delete(sLog);
			var oService = new XMPPWindowsService();
			typeof(XMPPWindowsService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oService, new object[] { new string[0] });

			NetworkStream oStranger = Connect();
			Talk(oStranger, sHeader, "</stream:features>");
			// A DIGEST-MD5 auth leaves the PLAIN split empty, so the server must reply with a
			// failure.
			Assert.Contains("<failure", Talk(oStranger, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>", "</failure>"));

			NetworkStream oAlice = Login("alice"), oBob = Login("bob");
			// An empty marker is always contained, so Talk only sends and returns without reading.
			Talk(oAlice, "<message to='bob@localhost' type='chat'><body>hi</body></message>", "");
			Assert.Contains("from=\"alice@localhost/desk\"", Talk(oBob, "", "</message>"));
			// The third user never logged in, so no stream matches and the message returns to its
			// sender as an error.
			Assert.Contains("type=\"error\"", Talk(oAlice, "<message to='carol@localhost'><body>hi</body></message>", "</message>"));

			typeof(XMPPWindowsService).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oService, null);
			// Once stopped, the listener refuses connections, and the TcpClient constructor
			// throws.
			Assert.Throws<SocketException>(() => Connect());
			string sText = File.ReadAllText(sLog);
			Assert.Contains("Service::OnStart", sText);
			Assert.Contains("Service::OnStop", sText);
		}

		private static NetworkStream Connect()
		{
			NetworkStream oStream = new TcpClient("localhost", 5222).GetStream();
			// A missing reply then fails the test with an IOException after five seconds instead
			// of hanging.
			oStream.ReadTimeout = 5000;
			return oStream;
		}

		private static NetworkStream Login(string sUser)
		{
			NetworkStream oStream = Connect();
			Talk(oStream, sHeader, "</stream:features>");
			// The PLAIN payload has an empty authorization identity, so the server takes the
			// second part as the user name.
			Talk(oStream, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + sUser + "\0secret")) + "</auth>", "<success");
			Talk(oStream, sHeader, "</stream:features>");
			Assert.Contains(sUser + "@localhost/desk", Talk(oStream, "<iq type='set' id='b'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>desk</resource></bind></iq>", "</iq>"));
			return oStream;
		}

		private static string Talk(NetworkStream oStream, string sSend, string sUntil)
		{
			byte[] aData = Encoding.UTF8.GetBytes(sSend);
			oStream.Write(aData, 0, aData.Length);
			string sReceived = "";
			while (!sReceived.Contains(sUntil))
			{
				// A read of zero bytes means the server closed the connection before the marker
				// arrived.
				int iRead = oStream.Read(aData = new byte[4096], 0, aData.Length);
				Assert.NotEqual(0, iRead);
				sReceived += Encoding.UTF8.GetString(aData, 0, iRead);
			}
			return sReceived;
		}
	}
}
