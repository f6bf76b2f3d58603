using System;
using Android.Runtime;

namespace Com.Draberia.Jmdns
{
	/// <summary>
	/// A peer the helper found: its service name, address, port and TXT record. The generated
	/// binding named this class without declaring it; its values are set when the peer is reported.
	/// </summary>
	[global::Android.Runtime.Register ("com/draberia/jmdns/PeerInfo", DoNotGenerateAcw=true)]
	public class PeerInfo : global::Java.Lang.Object
	{
		public PeerInfo (string name, string host, int port, string description)
		{
			Name = name;
			Host = host;
			Port = port;
			Description = description;
		}

		public string Name { get; }

		public string Host { get; }

		public int Port { get; }

		public string Description { get; }
	}
}
