/*
 * xUnit tests for the azip command line and the ZipWrapper library. Each test gets a fresh
 * temporary directory holding src/a.txt and src/sub/ü x.txt, built in the constructor and deleted
 * in Dispose. The tests run azip in-process through its entry point with the console captured,
 * then check listings, extracted files and thrown exceptions.
 */
using System;
using System.IO;
using AZipWrapper;
using Ionic.Zip;
using Xunit;

public class AZipTests : IDisposable
{
  readonly string dir = Directory.CreateTempSubdirectory().FullName;

  public AZipTests()
  {
    Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
    File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "top");
    // The nested file's name has a non-ASCII letter and a space, so round trips must keep both
    // intact.
    File.WriteAllText(Path.Combine(dir, "src", "sub", "ü x.txt"), "deep");
  }

  public void Dispose()
  {
    Directory.Delete(dir, true);
  }

  string P(string name)
  {
    return Path.Combine(dir, name);
  }

  /** runs azip's own entry point; returns standard output and error **/
  (string, string) Azip(params string[] args)
  {
    // Console writers are process-wide, so the finally block restores them even when azip throws.
    TextWriter oldOut = Console.Out, oldErr = Console.Error;
    StringWriter output = new StringWriter(), error = new StringWriter();
    Console.SetOut(output);
    Console.SetError(error);
    try
    {
      // Exceptions thrown inside azip reach the caller wrapped in TargetInvocationException.
      System.Reflection.Assembly.Load("azip").EntryPoint.Invoke(null, new object[] { args });
    }
    finally
    {
      Console.SetOut(oldOut);
      Console.SetError(oldErr);
    }
    return (output.ToString(), error.ToString());
  }

  [Fact]
  public void CompressThenListPrintsFilesOnly()
  {
    Azip(P("out.zip"), P("src"));
    string nl = Environment.NewLine;
    // The listing holds only files, never the sub directory entry, uses a backslash separator and
    // ends with the file count.
    Assert.Equal(("a.txt" + nl + "sub\\ü x.txt" + nl + "contains 2 files" + nl, ""), Azip("-l", P("out.zip")));
    Azip(P("slash.zip"), P("src") + Path.DirectorySeparatorChar);
    Assert.Equal(Azip("-l", P("out.zip")), Azip("-l", P("slash.zip")));
  }

  [Fact]
  public void CompressThenDecompressGivesTreeBack()
  {
    Azip(P("out.zip"), P("src"));
    File.WriteAllText(P("src/a.txt"), "new");
    // Compressing onto an existing archive must replace its contents, which is why dst/a.txt reads
    // "new".
    Azip(P("out.zip"), P("src"));
    Azip("-d", P("out.zip"), P("dst"));
    Assert.Equal("new", File.ReadAllText(P("dst/a.txt")));
    Assert.Equal("deep", File.ReadAllText(P("dst/sub/ü x.txt")));
  }

  [Fact]
  public void DecompressRefusesEntryOutsideBeforeWriting()
  {
    using (ZipFile zip = new ZipFile(P("evil.zip")))
    {
      zip.AddEntry("good.txt", "good");
      zip.AddEntry("../evil.txt", "evil");
      zip.Save();
    }
    Assert.Throws<IOException>(() => ZipWrapper.UnzipDirectory(P("dst/inner"), P("evil.zip")));
    // The refusal must come before any write, so not even the dst parent directory appears.
    Assert.False(Directory.Exists(P("dst")));
  }

  [Fact]
  public void OtherArgumentsPrintUsageOnError()
  {
    (string output, string error) = Azip("-x", "a", "b", "c");
    Assert.Equal("", output);
    Assert.Contains("azip -d ZIP_FILE_NAME TARGET_DIRECTORY", error);
  }

  [Fact]
  public void UnzipSingleFileWritesOneEntryAndKeepsExistingFile()
  {
    Azip(P("out.zip"), P("src"));
    ZipWrapper.UnzipSingleFile("sub/ü x.txt", P("one.txt"), P("out.zip"));
    Assert.Equal("deep", File.ReadAllText(P("one.txt")));
    // An existing target file is not overwritten; the call throws and "deep" survives.
    Assert.Throws<IOException>(() => ZipWrapper.UnzipSingleFile("a.txt", P("one.txt"), P("out.zip")));
    Assert.Equal("deep", File.ReadAllText(P("one.txt")));
    Assert.Throws<FileNotFoundException>(() => ZipWrapper.UnzipSingleFile("none.txt", P("none.txt"), P("out.zip")));
    Assert.False(File.Exists(P("none.txt")));
  }
}
