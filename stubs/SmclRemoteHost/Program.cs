// Stands in for the SMCL remoting host: the server program on which SmclEnv.CreateRemote
// (Evnorio.Smcl/src/SmclEnv.cs) activates SmclEnv objects. That program is not part of this repository.
// Usage: SmclRemoteHost <port>. Registers SmclEnv as a client-activated type on a TCP channel bound to
// 127.0.0.1:<port>, writes "ready" and runs until it is stopped.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

static class Program
{
	static void Main(string[] args)
	{
		var props = new Hashtable();
		props["port"] = int.Parse(args[0]);
		props["bindTo"] = "127.0.0.1";
		ChannelServices.RegisterChannel(new TcpChannel(props, null, null), false);
		RemotingConfiguration.RegisterActivatedServiceType(typeof(Evnorio.Smcl.SmclEnv));
		Console.WriteLine("ready");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}
}
