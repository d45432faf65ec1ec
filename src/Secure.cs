/*
 * Builds a self-signed RSA server certificate in memory for Kestrel's HTTPS endpoint, and can also
 * write one to disk as a PFX file. buildSelfSignedServerCertificate creates a 2048-bit key and
 * signs with SHA-256. It adds key usage, one extended key usage, and alternative names for the
 * IPv4 and IPv6 loopback addresses, localhost and the given host name. The certificate is exported
 * to PFX and reloaded, so the returned object carries a private key the server can use.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PeltaFen
{
    public class Secure
    {
        public string CertificateName = "PeltaFen";

        /// <summary>
        /// Создание самоподписанного сертификата
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public X509Certificate2 buildSelfSignedServerCertificate(string name, string CertificateName, string password)
        {
            SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();
            sanBuilder.AddIpAddress(IPAddress.Loopback);
            sanBuilder.AddIpAddress(IPAddress.IPv6Loopback);
            sanBuilder.AddDnsName("localhost");
            sanBuilder.AddDnsName(name);

            // The parameter, not the field of the same name, sets the subject common name.
            X500DistinguishedName distinguishedName = new X500DistinguishedName($"CN={CertificateName}");

            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest(distinguishedName,
                    rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                request.CertificateExtensions.Add(
                    new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));

                request.CertificateExtensions.Add(
                    new X509EnhancedKeyUsageExtension(
                        new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

                request.CertificateExtensions.Add(sanBuilder.Build());

                // Validity starts one day in the past, so a clock slightly behind still accepts
                // it, and ends 3650 days ahead.
                X509Certificate2 certificate = request.CreateSelfSigned(
                    new DateTimeOffset(DateTime.UtcNow.AddDays(-1)), new DateTimeOffset(DateTime.UtcNow.AddDays(3650)));

                // https://github.com/dotnet/aspnetcore/issues/28979#issuecomment-799715490
                if (OperatingSystem.IsWindows()) certificate.FriendlyName = CertificateName;

                // Reloading from PFX bytes with MachineKeySet and Exportable gives a certificate
                // whose private key comes from the PFX. It no longer depends on the rsa object,
                // which is disposed when the using block ends.
                return new X509Certificate2(certificate.Export(X509ContentType.Pfx, password), password,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
            }
        }

        public void savepfx(string name, string CertificateName, string password)
        {
            X509Certificate2 certificate = buildSelfSignedServerCertificate(name, CertificateName, password);
            byte[] pfxBytes = certificate.Export(X509ContentType.Pfx, password);

            // The file is written to the process working directory and named after
            // CertificateName. A second call with the same name overwrites it.
            File.WriteAllBytes(CertificateName + ".pfx", pfxBytes);
        }
    }   
}
