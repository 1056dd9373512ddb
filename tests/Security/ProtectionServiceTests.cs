using System.Security.Cryptography;
using Common;
using Security.Algorithms.GHASH;
using Security.P4363;
using Security.Streams;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class ProtectionServiceTests
{
    const string KeyId = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    static (PasswordProtectionService, PasswordCredential) ServiceWithPassword(string password)
    {
        var service = new PasswordProtectionService();
        var credential = new PasswordCredential { KeyIdentifier = KeyId, Password = password };
        service.AddCredential(credential);
        return (service, credential);
    }

    [Fact]
    public void ProtectedDataComesBackWithTheSameKeyOnly()
    {
        var service = new PasswordProtectionService();
        var key = service.CreateKey();
        var plain = "table row content".ToUTF8();

        var cipher = service.Protect(key, plain);
        // The random IV leads the cipher text, so two protections of the same data differ.
        Assert.Equal(global::Security.P4363.Abstract.ProtectionService.BlockSize + 32, cipher.Length);
        Assert.NotEqual(cipher, service.Protect(key, plain));
        Assert.Equal(plain, service.UnProtect(key, cipher));

        Assert.Throws<ArgumentException>(() => service.LoadKey(new byte[16]));
    }

    [Fact]
    public void KeyCryptogramOpensUnderTheSamePasswordInAnotherService()
    {
        var (first, _) = ServiceWithPassword("secret");
        var key = first.CreateKey();
        var cryptogram = first.GenerateKeyCryptogram(key, KeyId.ToLower());
        var cipher = first.Protect(key, "row".ToUTF8());

        var (second, _) = ServiceWithPassword("secret");
        var reopened = second.OpenKeyCryptogram(KeyId, cryptogram);
        Assert.Equal("row".ToUTF8(), second.UnProtect(reopened, cipher));

        // No credential stands under another key identifier.
        Assert.Throws<ArgumentException>(() => first.GenerateKeyCryptogram(key, "ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ"));
    }

    [Fact]
    public void Aes3056CryptogramWithADamagedPayloadIsRefused()
    {
        var protection = new global::Security.Protection.Aes3056Protection();
        protection.SetKey(new byte[16]);
        var plain = "row one, row two, row three, and the row after them".ToUTF8();
        var cipher = protection.Protect(plain);
        Assert.Equal(plain, protection.UnProtect(cipher));

        // One byte of the first payload block changed on its way, far from the last two blocks.
        cipher[16] ^= 1;
        Assert.Throws<global::Security.Exceptions.ProtectionException>(() => protection.UnProtect(cipher));
    }

    [Fact]
    public void DigestStreamHashesWhatPassesThrough()
    {
        var data = "content of a stream".ToUTF8();
        var destination = new MemoryStream();
        using var digest = new SHA256DigestWriteStream(destination);
        digest.Write(data, 0, data.Length);

        Assert.Equal(SHA256.Create().ComputeHash(data), digest.GetDigest());
        Assert.Equal(data, destination.ToArray());
        Assert.Equal(data.Length, digest.GetComputedLength());

        using var reader = new SHA256DigestReadStream(new MemoryStream(data));
        reader.CopyTo(Stream.Null);
        Assert.Equal(digest.GetDigest(), reader.GetDigest());
    }

    sealed class OneByteReadStream : MemoryStream
    {
        public OneByteReadStream(byte[] data) : base(data) { }
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
    }

    [Fact]
    public void StreamEncryptionDecryptsFromAStreamThatReadsOneByteAtATime()
    {
        var key = new byte[32];
        var context = new global::QUASADEX.Security.Type2StreamEncryptionContext(key);
        var plain = "stream encryption content".ToUTF8();

        var cipher = (MemoryStream)context.Encrypt(new MemoryStream(plain));
        var result = new MemoryStream();
        context.Decrypt(new OneByteReadStream(cipher.ToArray())).CopyTo(result);

        Assert.Equal(plain, result.ToArray());
    }

    [Fact]
    public void GhashTagDoesNotDependOnHowTheContentIsSplitIntoWrites()
    {
        var h = new byte[16];
        h[0] = 0x66;
        h[15] = 0x2E;
        var data = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();

        var whole = GHASHFactory.Create(h);
        whole.Write(data);
        var split = GHASHFactory.Create(h);
        split.Write(data, 0, 5);
        split.Write(data, 5, 30);
        split.Write(data, 35, 5);

        Assert.Equal(whole.ComputeTag(null), split.ComputeTag(null));
    }
}
