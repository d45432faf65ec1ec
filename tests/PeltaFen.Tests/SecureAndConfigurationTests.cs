/*
 * Tests two paths outside the HTTP pipeline: Secure.savepfx must write a PKCS#12 file that loads
 * back with its password, and Configuration.InitConfig must fail and record the reason when its
 * file is absent.
 */
using System.Security.Cryptography.X509Certificates;

namespace PeltaFen.Tests
{
    public class SecureAndConfigurationTests
    {
        /// <summary>
        /// Points ConfigFileName at a file no test creates, so InitConfig takes its missing-file
        /// branch.
        /// </summary>
        private class MissingConfiguration : Configuration
        {
            public MissingConfiguration()
            {
                ConfigFileName = "missing.cfg";
            }
        }

        [Fact]
        public void SavepfxWritesLoadableCertificate()
        {
            new Secure().savepfx("NEWPC", "PeltaFenTest", "test-password");

            using var certificate = X509CertificateLoader.LoadPkcs12FromFile("PeltaFenTest.pfx", "test-password");
            Assert.Equal("CN=PeltaFenTest", certificate.Subject);
            Assert.True(certificate.MatchesHostname("localhost"));
        }

        [Fact]
        public void MissingConfigFileFailsInit()
        {
            var config = new MissingConfiguration();

            Assert.False(config.InitConfig());
            Assert.Equal("Не найден файл конфигурации сервиса", config.LastException.Message);
        }
    }
}
