using Microsoft.VisualBasic.CompilerServices;
using System;

namespace Cylatia.Services.XMPP
{
	[StandardModule]
	internal sealed class XMPPUtility
	{
		public static string ConvertSystemSMTPToEMailAddress(string sAddress)
        {
            sAddress = sAddress.Replace("[SMTP:", "");
            sAddress = sAddress.Replace("]", "");

            return sAddress;
		}
	}
}
