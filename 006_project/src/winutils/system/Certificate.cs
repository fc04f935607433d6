/*
 * Exports the current user's trusted root certificates to a text file. Each certificate gets a
 * name line, a thumbprint line and a PEM block. The text is built in memory, the store is closed,
 * and the file is then written with LF line endings. The private helpers turn one certificate into
 * PEM text and test whether its subject equals its issuer.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace winutils.system;

internal class Certificate
{
    public static void SaveCurrentUserRootCertsToFile(string savePath)
    {
        X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        X509Certificate2Collection certs = store.Certificates;
        // Prints the number of certificates found before the export.
        Console.WriteLine(string.Format("总共{0}个证书", certs.Count));
        StringBuilder sb = new StringBuilder();
        foreach (var cert in certs)
        {
            sb.AppendLine("SimpleName: " + cert.GetNameInfo(X509NameType.SimpleName, false));
            sb.AppendLine("Thumbprint: " + cert.Thumbprint);
            sb.AppendLine("-----BEGIN CERTIFICATE-----");
            // The DER bytes are Base64-encoded with a line break every 76 characters, as in PEM
            // bodies.
            sb.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert),
                Base64FormattingOptions.InsertLineBreaks));
            sb.AppendLine("-----END CERTIFICATE-----");
        }

        store.Close();
        // StreamWriter creates the file at savePath, or overwrites it if it exists.
        using (var writer = new StreamWriter(savePath))
        {
            // AppendLine and InsertLineBreaks emit CRLF on Windows, and this replacement leaves
            // LF-only output.
            writer.Write(sb.ToString().Replace("\r\n", "\n"));
        }

        Console.WriteLine("根证书导出到" + savePath);
    }

    static bool IsSelfSigned(X509Certificate2 cert)
    {
        // Compares the raw encoded names byte by byte, so equal names stored with different
        // encodings count as different.
        return cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData);
    }

    //导出为 PEM 格式
    static string ExportToPem(X509Certificate2 cert)
    {
        var sb = new StringBuilder();
        sb.AppendLine("-----BEGIN CERTIFICATE-----");
        sb.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
        sb.AppendLine("-----END CERTIFICATE-----");
        return sb.ToString();
    }
}
