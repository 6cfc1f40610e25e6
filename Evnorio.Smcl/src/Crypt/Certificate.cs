namespace Evnorio.Crypt
{
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Cryptography.Xml;
	using System.Xml;

	/// <summary>An X.509 certificate that signs SMCL document content and verifies such signatures.</summary>
	public class Certificate : X509Certificate2
	{
		public Certificate(X509Certificate2 cert) : base(cert) { }

		/// <summary>Writes a <c>signed</c> element holding an XML signature of <paramref name="signedXml"/> made with this certificate's private key.</summary>
		public void WriteXmlSignature(XmlWriter w, string signedXml, string ns)
		{
			var sx = new SignedXml(LoadContent(signedXml));
			sx.SigningKey = PrivateKey;
			sx.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
			var reference = new Reference("");
			reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
			reference.AddTransform(new XmlDsigC14NTransform());
			sx.AddReference(reference);
			sx.KeyInfo = new KeyInfo();
			sx.KeyInfo.AddClause(new KeyInfoX509Data(this));
			sx.ComputeSignature();
			w.WriteStartElement("signed", ns);
			sx.GetXml().WriteTo(w);
			w.WriteEndElement();
		}

		/// <summary>Checks the <c>signed</c> element at <paramref name="r"/> against <paramref name="signedXml"/> and moves past it.</summary>
		/// <returns>the signers' certificates</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException">0x80090306 if the signature does not match.</exception>
		public static Certificate[] VerifyXmlSignature(XmlTextReader r, string signedXml)
		{
			var signed = new XmlDocument();
			signed.LoadXml(r.ReadOuterXml());
			var sig = signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			var sx = new SignedXml(LoadContent(signedXml));
			var signers = new System.Collections.ArrayList();
			if (sig.Count == 1)
			{
				sx.LoadXml((XmlElement)sig[0]);
				foreach (KeyInfoClause clause in sx.KeyInfo)
					if (clause is KeyInfoX509Data)
						foreach (X509Certificate cert in ((KeyInfoX509Data)clause).Certificates)
							signers.Add(new Certificate(new X509Certificate2(cert)));
			}
			if (signers.Count == 0 || !sx.CheckSignature((Certificate)signers[0], true))
				throw new System.Runtime.InteropServices.COMException(
					"The signature is invalid", unchecked((int)0x80090306));
			return (Certificate[])signers.ToArray(typeof(Certificate));
		}

		static XmlDocument LoadContent(string xml)
		{
			var doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>Shows the subject, issuer, validity and thumbprint of this certificate.</summary>
		public void Display()
		{
			System.Windows.Forms.MessageBox.Show(string.Format("{0}\n\n{1}\n\n{2:d} - {3:d}\n\n{4}",
				Subject, Issuer, NotBefore, NotAfter, Thumbprint), "Сертификат");
		}
	}
}
