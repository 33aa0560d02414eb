/*
 * Serves one client connection of a small XMPP server. It reads the client's stream header, offers
 * stream features, then parses each top-level stanza to handle SASL PLAIN login, resource binding,
 * session and roster queries, and relays messages and presence. Run loops on its own thread until
 * the client ends the stream or the socket fails. It then leaves the service's shared list and, if
 * bound, announces itself unavailable. Routing finds targets by their bound JID in that list, and
 * Send locks the socket so several threads can write to one client.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CylaTia.Services.XMPP
{
	public class XMPPStream
	{
		private static readonly object oLogLock = new object();
		private static readonly XNamespace nsClient = "jabber:client";
		private XMPPService oService;
		private TcpClient oClient;
		private NetworkStream oNetwork;
		private string sDomain;
		private string sUser;
		internal string sJID;

		public XMPPStream(XMPPService oService, TcpClient oClient)
		{
			this.oService = oService;
			this.oClient = oClient;
			oNetwork = oClient.GetStream();
		}

		public static void LogActivity(string sActivity, XMPPStream oStream, string sData, Exception oException)
		{
			// Streams log from many threads, so the lock keeps appended lines whole. Each line
			// holds tab-separated fields: a sortable local timestamp, the activity, the JID if
			// bound, the data and the exception message.
			lock (oLogLock)
			{
				File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMPPService.log"), DateTime.Now.ToString("s") + "\t" + sActivity + "\t" + oStream?.sJID + "\t" + sData + "\t" + oException?.Message + Environment.NewLine);
			}
		}

		internal void Run()
		{
			try
			{
				XmlReader oReader = null;
				while (true)
				{
					// A null reader means a stream (re)start. After a successful login it is set
					// to null, so the client's fresh header is parsed by a new reader, and the
					// features switch from the PLAIN mechanism to bind and session because sUser
					// is now set.
					if (oReader == null)
					{
						oReader = XmlReader.Create(oNetwork);
						oReader.MoveToContent();
						sDomain = oReader.GetAttribute("to");
						Send("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' from='" + sDomain + "' id='" + Guid.NewGuid().ToString("N") + "' version='1.0'><stream:features>" + (sUser == null ? "<mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism></mechanisms>" : "<bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/>") + "</stream:features>");
					}
					// Steps off the stream element or the stanza just loaded. Anything other than
					// a new element, such as the closing stream tag or end of input, ends the
					// session.
					oReader.Read();
					if (oReader.MoveToContent() != XmlNodeType.Element)
					{
						break;
					}
					XElement oStanza = XElement.Load(oReader.ReadSubtree());
					switch (oStanza.Name.LocalName)
					{
						case "auth":
							// PLAIN: authorization identity, user name and password, split by NUL.
							string[] aPlain = (string)oStanza.Attribute("mechanism") == "PLAIN" ? Encoding.UTF8.GetString(Convert.FromBase64String(oStanza.Value)).Split('\0') : new string[0];
							// For the payload "\0bob\0secret" the split gives "", "bob" and
							// "secret": three parts with a non-empty user name, so login succeeds
							// as bob. A mechanism other than PLAIN yields an empty array and a
							// failure reply.
							if (aPlain.Length == 3 && aPlain[1] != "")
							{
								sUser = aPlain[1];
								LogActivity("XMPPStream::Login", this, sUser, null);
								Send("<success xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>");
								oReader = null;
							}
							else
							{
								Send("<failure xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><not-authorized/></failure>");
							}
							break;
						case "iq":
							Answer(oStanza);
							break;
						case "message":
						case "presence":
							Route(oStanza);
							break;
					}
				}
			}
			catch (Exception oException)
			{
				LogActivity("XMPPStream::Run", this, "", oException);
			}
			finally
			{
				// Leaving the list first means no other stream routes to this connection once it
				// is closing.
				lock (oService.oStreams)
				{
					oService.oStreams.Remove(this);
				}
				Close();
				LogActivity("XMPPStream::Close", this, "", null);
				if (sJID != null)
				{
					// The presence has no "to" attribute, so Route sends it to every other bound
					// stream, stamped with this stream's JID.
					Route(new XElement(nsClient + "presence", new XAttribute("type", "unavailable")));
				}
			}
		}

		private void Answer(XElement oIQ)
		{
			// The reply carries the request's id so the client can match it to its query.
			var oReply = new XElement(nsClient + "iq", new XAttribute("type", "result"), oIQ.Attribute("id"));
			// An iq with no child falls back to itself, whose jabber:client namespace reaches the
			// error case.
			XElement oQuery = oIQ.Elements().FirstOrDefault() ?? oIQ;
			switch (oQuery.Name.NamespaceName)
			{
				case "urn:ietf:params:xml:ns:xmpp-bind":
					string sResource = (string)oQuery.Element(oQuery.Name.Namespace + "resource");
					// For user bob on domain localhost with resource desk this gives
					// "bob@localhost/desk". A missing or empty resource becomes a 32-digit hex
					// GUID.
					sJID = sUser + "@" + sDomain + "/" + (string.IsNullOrEmpty(sResource) ? Guid.NewGuid().ToString("N") : sResource);
					oReply.Add(new XElement(oQuery.Name, new XElement(oQuery.Name.Namespace + "jid", sJID)));
					break;
				case "urn:ietf:params:xml:ns:xmpp-session":
					break;
				// Only a roster get is answered, with an empty query element. A roster set falls
				// through to the error case.
				case "jabber:iq:roster" when (string)oIQ.Attribute("type") == "get":
					oReply.Add(new XElement(oQuery.Name));
					break;
				default:
					oReply.SetAttributeValue("type", "error");
					oReply.Add(ServiceUnavailable());
					break;
			}
			Send(oReply);
		}

		// To the addressee; a presence without one goes to every other logged-in stream.
		private void Route(XElement oStanza)
		{
			string sTo = (string)oStanza.Attribute("to");
			oStanza.SetAttributeValue("from", sJID);
			XMPPStream[] aTargets;
			lock (oService.oStreams)
			{
				// Streams that are not yet bound are never targets. A bare address such as
				// "bob@localhost" matches every resource of that user by prefix, and a full JID
				// matches exactly. A stanza with no addressee goes only to other streams and only
				// when it is a presence.
				aTargets = oService.oStreams.Where(o => o.sJID != null && (sTo == null ? o != this && oStanza.Name.LocalName == "presence" : o.sJID == sTo || o.sJID.StartsWith(sTo + "/"))).ToArray();
			}
			foreach (XMPPStream oTarget in aTargets)
			{
				oTarget.Send(oStanza);
			}
			// An undelivered message is returned to its sender as a service-unavailable error,
			// with the addresses swapped. A message without "to" reaches this case and loses its
			// from attribute, because setting null removes it.
			if (aTargets.Length == 0 && oStanza.Name.LocalName == "message")
			{
				oStanza.SetAttributeValue("from", sTo);
				oStanza.SetAttributeValue("to", sJID);
				oStanza.SetAttributeValue("type", "error");
				oStanza.Add(ServiceUnavailable());
				Send(oStanza);
			}
		}

		private static XElement ServiceUnavailable()
		{
			return new XElement(nsClient + "error", new XAttribute("type", "cancel"), new XElement(XNamespace.Get("urn:ietf:params:xml:ns:xmpp-stanzas") + "service-unavailable"));
		}

		private void Send(XElement oStanza)
		{
			Send(oStanza.ToString(SaveOptions.DisableFormatting));
		}

		private void Send(string sData)
		{
			byte[] aData = Encoding.UTF8.GetBytes(sData);
			try
			{
				// Route on other threads writes to this socket too, so the lock keeps stanzas from
				// interleaving.
				lock (oNetwork)
				{
					oNetwork.Write(aData, 0, aData.Length);
				}
			}
			catch (Exception oException)
			{
				// Write failures are logged rather than thrown, so one dead target does not stop
				// Route from reaching the remaining targets.
				LogActivity("XMPPStream::Send", this, "", oException);
			}
		}

		internal void Close()
		{
			oClient.Close();
		}
	}
}
