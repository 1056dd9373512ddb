using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class ChecksumInstructionTests
{
    // The shell's local file system is the working directory, so the folder is made below it.
    [Fact]
    public async Task ChecksumsALocalFileAndFolderThroughTheShell()
    {
        var name = Path.GetRandomFileName();
        var folder = Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), name, "docs")).Parent.FullName;
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        File.WriteAllText(Path.Combine(folder, "docs", "b.txt"), "world!");
        try
        {
            var shell = new DORLERIAShellProgram();

            var result = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = $"checksum -c -l {name}/a.txt", WantOutput = true });

            Assert.Null(result.Error);
            using (var sha = SHA256.Create())
                Assert.Equal(sha.ComputeHash(Encoding.UTF8.GetBytes("hello")).To20String(), result.Content.Trim());

            var checksum = new ChecksumInstruction { Path = new PathSpecModel(name, true) };
            using (var ic = shell.CreateInstructionContext())
                await checksum.ExecuteAsync(ic);

            Assert.Equal(2, checksum.Result.NumberOfFiles);
            Assert.Equal(1, checksum.Result.NumberOfDirectories);
            Assert.Equal(11, checksum.Result.NumberOfBytes);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
