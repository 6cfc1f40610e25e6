/*
 * Tests for certificate creation and for the remote environment. Pfx builds a self-signed RSA
 * certificate with its private key inside a password-protected PKCS #12 blob. The remoting test
 * starts the host process on a free port, waits for it to report "ready", and reads a temporary
 * file through the proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evnorio.Crypt;
using Evnorio.Smcl;
using Xunit;

namespace SMCLForms.Tests
{
	public class CryptTests
	{
		/// <summary>A throwaway self-signed certificate with its private key, as PKCS #12 bytes.</summary>
		internal static byte[] Pfx(string subject, string password)
		{
			// A 2048-bit key signs its own certificate, so subject and issuer are the same.
			var rsa = new RSACryptoServiceProvider(2048);
			var b = new Mono.Security.X509.X509CertificateBuilder(3);
			b.SerialNumber = Guid.NewGuid().ToByteArray();
			b.IssuerName = b.SubjectName = "CN=" + subject;
			// The certificate is valid from one day before now to 30 days after, so it is already
			// in force when it is used.
			b.NotBefore = DateTime.Now.AddDays(-1);
			b.NotAfter = DateTime.Now.AddDays(30);
			b.SubjectPublicKey = rsa;
			b.Hash = "SHA256";
			var p12 = new Mono.Security.X509.PKCS12();
			p12.Password = password;
			p12.AddCertificate(new Mono.Security.X509.X509Certificate(b.Sign(rsa)));
			// The private key is added as a shrouded key bag, so the blob carries the key along
			// with the certificate.
			p12.AddPkcs8ShroudedKeyBag(rsa);
			return p12.GetBytes();
		}

		internal static Certificate MakeCertificate(string subject)
		{
			// Exportable lets the key's private parameters be exported again, as CryptUI.Import
			// does.
			return new Certificate(new X509Certificate2(Pfx(subject, "pw"), "pw", X509KeyStorageFlags.Exportable));
		}

		[Fact]
		public void RemoteEnvironmentRunsOnTheHost()
		{
			// Listening on port 0 makes the system pick a free port. The listener is stopped at
			// once so that the host can bind that port.
			var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			free.Start();
			int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmclRemoteHost.exe");
			bool mono = Type.GetType("Mono.Runtime") != null;
			// Under Mono the host exe is started through the mono command, with the exe path
			// quoted before the port.
			var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (var host = Process.Start(start))
				try
				{
					// The host prints "ready" once it is listening, so the connection is not made
					// earlier.
					Assert.Equal("ready", host.StandardOutput.ReadLine());
					SmclEnv env = SmclEnv.CreateRemote(new Uri("tcp://127.0.0.1:" + port), null);
					Assert.True(System.Runtime.Remoting.RemotingServices.IsTransparentProxy(env));
					Assert.NotNull(env.Encoding);
					string entity = Path.GetTempFileName();
					File.WriteAllText(entity, "<entity/>");
					// The file is read on the host's side and its text comes back through the
					// proxy.
					Assert.Equal("<entity/>", env.OpenUri(new Uri(entity).AbsoluteUri).ReadToEnd());
					File.Delete(entity);
				}
				finally
				{
					// The host is killed even when an assertion fails.
					host.Kill();
				}
		}
	}
}
