/*
 * Checks IEncryptionService on files in temporary folders, and checks ISerializer round trips in
 * string and byte form.
 */
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Serialization;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class EncryptionAndSerializerTests(AppFixture app)
{
    /// <summary>
    /// Resolves the encryption service in a new scope for each call. Task.FromResult fits the
    /// synchronous work into InScopeAsync.
    /// </summary>
    private async Task<T> Use<T>(Func<IEncryptionService, T> work) => await app.InScopeAsync(sp => Task.FromResult(work(sp.GetRequiredService<IEncryptionService>())));

    [Fact]
    public async Task Encrypt_then_decrypt_gives_back_the_file_and_each_encryption_differs()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(folder, "backup.zip");
        // The cast wraps i, so the 1000 bytes repeat 0 to 255.
        var content = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        await File.WriteAllBytesAsync(file, content);

        var encrypted = await Use(s => s.Encrypt(folder, file, "key"));
        var first = await File.ReadAllBytesAsync(encrypted);
        // The second result is read from the same path as the first. Different bytes show that
        // encrypting the same file with the same key is not deterministic.
        await Use(s => s.Encrypt(folder, file, "key"));
        var second = await File.ReadAllBytesAsync(encrypted);
        // Deleting the source means Decrypt must write the file back to its original path.
        File.Delete(file);
        var decrypted = await Use(s => s.Decrypt(folder, encrypted, "key"));

        Assert.Equal(file, decrypted);
        Assert.Equal(content, await File.ReadAllBytesAsync(decrypted));
        Assert.NotEqual(first, second);
    }

    [Fact]
    public async Task Decrypt_gives_empty_for_a_cut_short_file_and_null_without_the_directory()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(folder, "short.zip.enc");
        // A 23-byte file of zeros, which the test expects Decrypt to reject with an empty string.
        await File.WriteAllBytesAsync(file, new byte[16 + 7]);

        Assert.Equal("", await Use(s => s.Decrypt(folder, file, "key")));
        // When the folder is missing, the test expects Decrypt to return null.
        Assert.Null(await Use(s => s.Decrypt(Path.Combine(folder, "missing"), file, "key")));
    }

    [Fact]
    public void Serializer_round_trips_string_and_byte_forms()
    {
        var serializer = app.Services.GetRequiredService<ISerializer>();
        // The null Note checks that a null member survives both forms. Record equality compares
        // members, so Assert.Equal checks content.
        var value = new Sample("backup", 3, null);

        Assert.Equal(value, serializer.Deserialize<Sample>(serializer.Serialize(value)));
        Assert.Equal(value, serializer.DeserializeBytes<Sample>(serializer.SerializeBytes(value)));
    }

    public record Sample(string Name, int Count, string? Note);
}
