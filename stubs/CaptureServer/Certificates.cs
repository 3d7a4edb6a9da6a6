// Stand-in for the capture app's server: its HTTPS certificates. A small CA (ca.pfx, ca.crt) and a
// server certificate (server.pfx) in the state folder; the CA goes into this user's .NET trust store.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TALDEVAN.Stubs
{
    public static class Certificates
    {
        const string CaName = "CN=TALDEVAN capture server stand-in CA";

        // localhost, the names of Constants.Remotes that are not IP addresses, and the app updater's host.
        static readonly string[] Hosts = { "localhost", "api.esp.example", "api.esp-uat.example", "api.esp2.example", "api.esp260.example", "api.esp261.example", "devserver.example", "esp.dravario.com" };

        public static X509Certificate2 ServerCertificate(string stateDir)
        {
            var (ca, fresh) = TrustedCa(stateDir);
            var path = Path.Combine(stateDir, "server.pfx");
            if (!fresh && File.Exists(path))
            {
                var old = X509CertificateLoader.LoadPkcs12FromFile(path, null);
                if (old.NotAfter > DateTime.Now.AddDays(7) && Hosts.All(h => old.MatchesHostname(h)))
                    return old;
            }
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            foreach (var host in Hosts)
                san.AddDnsName(host);
            san.AddIpAddress(IPAddress.Loopback);
            san.AddIpAddress(IPAddress.IPv6Loopback);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            using var signed = req.Create(ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(365), RandomNumberGenerator.GetBytes(16));
            var pfx = signed.CopyWithPrivateKey(key).Export(X509ContentType.Pfx);
            File.WriteAllBytes(path, pfx);
            return X509CertificateLoader.LoadPkcs12(pfx, null);
        }

        /// <summary>
        /// The state folder's CA; a new folder takes the CA this user already trusts (kept with its key in
        /// the CurrentUser Root store), so temporary state folders do not pile up CAs there.
        /// </summary>
        static (X509Certificate2, bool) TrustedCa(string stateDir)
        {
            var path = Path.Combine(stateDir, "ca.pfx");
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            var fresh = !File.Exists(path);
            var ca = !fresh ? X509CertificateLoader.LoadPkcs12FromFile(path, null, X509KeyStorageFlags.Exportable)
                : root.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, CaName, false)
                    .FirstOrDefault(c => c.HasPrivateKey && c.NotAfter > DateTime.Now.AddDays(30)) ?? NewCa();
            if (fresh)
            {
                File.WriteAllBytes(path, ca.Export(X509ContentType.Pfx));
                File.WriteAllText(Path.Combine(stateDir, "ca.crt"), ca.ExportCertificatePem());
            }
            if (root.Certificates.Find(X509FindType.FindByThumbprint, ca.Thumbprint, false).Count == 0)
                root.Add(ca);
            return (ca, fresh);
        }

        static X509Certificate2 NewCa()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest(CaName, key, HashAlgorithmName.SHA256);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            using var ca = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            return X509CertificateLoader.LoadPkcs12(ca.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
        }
    }
}
