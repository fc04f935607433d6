using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>project.exe, run through its own Main as the command line runs it.</summary>
    public class ProjectExeTests
    {
        /// <summary>
        /// Main is non-public and static, so it is found by reflection; the args array is wrapped
        /// in an object[] so it arrives as Main's single string[] parameter.
        /// </summary>
        private static void RunMain(params string[] args)
        {
            var main = Assembly.Load("project").GetType("project.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                // Rethrows what Main threw, so Assert.Throws sees ArgumentException rather than
                // TargetInvocationException.
                throw e.InnerException;
            }
        }

        // A self-signed certificate the test puts into the store, so the export has a block to write.
        private const string TestRootDer = "MIIBjTCCATOgAwIBAgIUU8GukZPmjIV2cIdKaZ5bm1B/9wkwCgYIKoZIzj0EAwIwGzEZMBcGA1UEAwwQQ1lWQVJPIFRlc3QgUm9vdDAgFw0yNjEyMTMxNzM2MjRaGA8yMTI2MTExOTE3MzYyNFowGzEZMBcGA1UEAwwQQ1lWQVJPIFRlc3QgUm9vdDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABE0fLA0xvuWHFtYYHG/m8HmXouZ8ncRQENlFq6GAGAzGXbRDmSq1F8S8m2iF+BZ4L+gW7jiKtcTOtV3cPo8n2rujUzBRMB0GA1UdDgQWBBTw2w0T0OFMnYSu0MOXK0fCkJgu4DAfBgNVHSMEGDAWgBTw2w0T0OFMnYSu0MOXK0fCkJgu4DAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIQCVQIxOQOxQVlwKK/Co6q5+QQDI0jL+X3k8vPuec3Hc1gIgNMkI19uqnKe2a5YXSnBpTvR52r6U/4VMJxmbwsus16U=";

        [Fact]
        public void SaveCurrentUserRootCertsToFile_WritesOnePemBlockPerCertificate()
        {
            var cert = new X509Certificate2(Convert.FromBase64String(TestRootDer));
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            // Counted after the Add, so the count includes the test certificate; the file must
            // hold exactly this many blocks.
            int count = store.Certificates.Count;
            store.Close();
            string file = Path.GetTempFileName();

            RunMain("SaveCurrentUserRootCertsToFile", file);

            string text = File.ReadAllText(file);
            // The export must use LF line endings only; a single CRLF fails the test.
            Assert.DoesNotContain("\r\n", text);
            Assert.Contains("SimpleName: CYVARO Test Root\nThumbprint: " + cert.Thumbprint + "\n-----BEGIN CERTIFICATE-----\n", text);
            // Splitting on a marker gives one piece more than it occurs, hence the -1: three
            // blocks give four pieces.
            Assert.Equal(count, text.Split(new[] { "-----BEGIN CERTIFICATE-----" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(count, text.Split(new[] { "-----END CERTIFICATE-----" }, StringSplitOptions.None).Length - 1);
        }

        [Theory]
        [InlineData("EnableHorizontalResize", "1f", "100")]
        [InlineData("EnableHorizontalResize", "1f", "0", "5")]
        [InlineData("EnableHorizontalResize", "1f", "100", "5", "-1")]
        [InlineData("DisableHorizontalResize")]
        public void ResizeCommands_RejectBadArgumentsBeforeAnyWindowsCall(params string[] args)
        {
            // Each row must be refused with ArgumentException; DisableHorizontalResize is given no
            // arguments at all.
            Assert.Throws<ArgumentException>(() => RunMain(args));
        }
    }
}
