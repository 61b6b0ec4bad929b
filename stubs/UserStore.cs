// Stand-in for the current user's Windows certificate stores and key containers (Mono's X509Store
// can't keep private keys): a folder in the user's profile holding PEM files for the pending
// requests' keys, the personal certificates with their keys and the stand-in CA's key and root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

static class UserStore
{
    public static string Folder(string name)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CryptoSignerUserStore", name);
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static AsymmetricCipherKeyPair CreateKey(int length)
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), length));
        return generator.GenerateKeyPair();
    }

    /// <summary>
    /// Takes the base64 body of a PEM text or of plain base64; throws FormatException for anything else.
    /// </summary>
    public static byte[] FromBase64(string text)
    {
        return Convert.FromBase64String(Regex.Replace(text, "-----[^-]*-----|\\s", ""));
    }

    public static void Write(string path, params object[] items)
    {
        using (var writer = new StreamWriter(path))
        {
            var pem = new PemWriter(writer);
            foreach (object item in items)
                pem.WriteObject(item);
        }
    }

    public static List<object> Read(string path)
    {
        using (var reader = File.OpenText(path))
        {
            var pem = new PemReader(reader);
            var items = new List<object>();
            for (object item = pem.ReadObject(); item != null; item = pem.ReadObject())
                items.Add(item);
            return items;
        }
    }

    private static string KeyFile(string folder, AsymmetricKeyParameter publicKey)
    {
        byte[] keyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(publicKey).GetEncoded();
        return Path.Combine(Folder(folder), Hex.ToHexString(DigestUtilities.CalculateDigest("SHA-1", keyInfo)) + ".pem");
    }

    public static void AddPendingRequest(AsymmetricCipherKeyPair key)
    {
        Write(KeyFile("Pending", key.Public), key.Private);
    }

    public static bool HasPendingRequest(X509Certificate certificate)
    {
        return File.Exists(KeyFile("Pending", certificate.GetPublicKey()));
    }

    /// <summary>
    /// Stores the certificate as personal with the pending request's key and drops the pending request.
    /// </summary>
    public static void InstallPersonal(X509Certificate certificate)
    {
        string pending = KeyFile("Pending", certificate.GetPublicKey());
        var key = (AsymmetricCipherKeyPair)Read(pending)[0];
        Write(KeyFile("My", key.Public), certificate, key.Private);
        File.Delete(pending);
    }

    public static IEnumerable<(X509Certificate Certificate, AsymmetricKeyParameter Key)> Personal()
    {
        return Directory.GetFiles(Folder("My"), "*.pem").Select(Read)
            .Select(items => ((X509Certificate)items[0], ((AsymmetricCipherKeyPair)items[1]).Private));
    }
}
