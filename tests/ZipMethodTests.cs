/*
 * Tests ZipMethod by running the program's entry point against a faked AppData tree and by calling
 * ProcessZip directly. WriteLog builds that tree, points the AppData variable at it and returns
 * the Temp folder. Start then runs Main.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;
using Zipfile_Toolbox;

public class ZipMethodTests
{
    /// <summary>
    /// A random name under the system temp path gives each test its own empty folder.
    /// </summary>
    static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Does the panel's part: writes the log naming `name` and returns the Temp folder.
    static string WriteLog(string name)
    {
        string appData = NewFolder();
        string logDir = Path.Combine(appData, "Adobe", "CEP", "extensions", "com.previewImage.panel");
        Directory.CreateDirectory(logDir);
        File.WriteAllText(Path.Combine(logDir, "DownImg.log"), name + "\nignored\n");
        string temp = Path.Combine(appData, "Adobe", "Toolbox Cache", "Temp");
        Directory.CreateDirectory(temp);
        // This changes the variable for the whole test process, so the next Start sees only this
        // new tree.
        Environment.SetEnvironmentVariable("AppData", appData);
        return temp;
    }

    /// <summary>
    /// Main is static, so the target is null; it gets an empty args array. Exceptions from Main
    /// come back wrapped in TargetInvocationException.
    /// </summary>
    static void Start() => typeof(ZipMethod).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

    [Fact]
    public void ProgramPacksTheNamedFolderAndMovesTheArchiveIntoIt()
    {
        string temp = WriteLog("photos");
        Directory.CreateDirectory(Path.Combine(temp, "photos", "sub"));
        File.WriteAllText(Path.Combine(temp, "photos", "a.txt"), "a");
        File.WriteAllText(Path.Combine(temp, "photos", "sub", "b.txt"), "b");

        Start();

        // The archive must no longer be in Temp but inside the packed folder. Entry names are
        // relative with forward slashes and are sorted, so their order in the archive does not
        // matter.
        Assert.False(File.Exists(Path.Combine(temp, "photos.zip")));
        using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(temp, "photos", "photos.zip")))
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
    }

    [Fact]
    public void ProgramLeavesNoArchiveWhenTheFolderIsMissing()
    {
        string temp = WriteLog("missing");

        var error = Assert.Throws<TargetInvocationException>(Start);

        Assert.IsType<FileNotFoundException>(error.InnerException);
        // GetFiles lists only files directly in Temp, so no stray missing.zip may be left there.
        Assert.Empty(Directory.GetFiles(temp));
    }

    [Fact]
    public void ExtractUnpacksTheArchiveIntoTheFolder()
    {
        string source = NewFolder(), target = Path.Combine(NewFolder(), "x");
        File.WriteAllText(Path.Combine(source, "a.txt"), "a");
        ZipFile.CreateFromDirectory(source, target + ".zip");

        // sourceDir is a folder, as Main sets it; the archive is targetDir + ".zip".
        new ZipMethod { sourceDir = source, targetDir = target, setKeyInp = "2" }.ProcessZip();

        Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
    }

    [Fact]
    public void ExtractDoesNothingWithoutTheArchive()
    {
        string target = Path.Combine(NewFolder(), "x");

        new ZipMethod { sourceDir = target + ".zip", targetDir = target, setKeyInp = "2" }.ProcessZip();

        // GetFileSystemEntries throws if target does not exist, so this also needs ProcessZip to
        // have created it.
        Assert.Empty(Directory.GetFileSystemEntries(target));
    }
}
