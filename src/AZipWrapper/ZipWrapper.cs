/*
 * Static helpers over Ionic.Zip pack a directory tree into an archive, unpack an archive, list its
 * file entries, or extract one entry to a new file. Every archive is opened through one of two
 * factory methods, so entry names are read and written with the system default code page.
 * Unzipping checks every entry name against the destination and throws before any file is written
 * if one would land outside it.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Ionic.Zip;

namespace AZipWrapper
{
  // =============================================
  // ZIP file manipulation
  // =============================================
  public class ZipWrapper
  {
    private static ZipFile createZipFileForRead(string filename)
    {
      ZipFile zf = ZipFile.Read(filename, new ReadOptions { Encoding = Encoding.Default });
      zf.ProvisionalAlternateEncoding = Encoding.Default;
      return zf;
    }
    
    private static ZipFile createZipFileForWrite(string filename)
    {
      ZipFile zf = new ZipFile(filename);
      zf.AlternateEncoding = Encoding.Default;
      // Forcing the alternate encoding for every entry keeps names consistent with how
      // createZipFileForRead decodes them.
      zf.AlternateEncodingUsage = ZipOption.Always;
      return zf;
    }
    
    /// <summary>
    /// Adds the files of directoryName first, then recurses into each subdirectory, so the list
    /// ends up holding every file in the tree.
    /// </summary>
    private static void buildFileList(
      ArrayList fileList, string directoryName)
    {
      string[] files = Directory.GetFiles(directoryName);
      fileList.AddRange(files);
      string[] dirs = Directory.GetDirectories(directoryName);
      foreach (string dir in dirs)
      {
        buildFileList(fileList, dir);
      }
    }

    public static void ZipDirectory(
      string zipFileName, string srcDirectory0)
    {
      // Removing the trailing separator makes GetFileName return the folder itself: "C:\data\src\"
      // gives "src" with parent "C:\data".
      string srcDirectory = Path.TrimEndingDirectorySeparator(
        Path.GetFullPath(srcDirectory0));
      string currentDir = Directory.GetCurrentDirectory();
      try
      {
        // The archive path is made absolute before the current directory changes, so a relative
        // zipFileName still refers to the caller's directory.
        using(ZipFile zip =
          createZipFileForWrite(Path.GetFullPath(zipFileName)))
        {
          // Working from the parent lets UpdateDirectory store entries under "src/..." instead of
          // absolute paths; the finally block restores the process-wide current directory even if
          // saving throws.
          Directory.SetCurrentDirectory(
            Path.GetDirectoryName(srcDirectory));
          zip.UpdateDirectory(Path.GetFileName(srcDirectory));
          zip.Save();
        }
      }
      finally
      {
        Directory.SetCurrentDirectory(currentDir);
      }
    }

    public static void UnzipDirectory(
      string dstDirectory, string zipFileName)
    {
      using (ZipFile zip = createZipFileForRead(zipFileName))
      {
        string baseDir = string.IsNullOrEmpty(dstDirectory)
          ? Directory.GetCurrentDirectory()
          : Path.GetFullPath(dstDirectory);
        foreach (ZipEntry entry in zip)
        {
          if (!isInsideDirectory(baseDir, entry.FileName))
          {
            throw new IOException(
              "Entry '" + entry.FileName +
              "' would be extracted outside of the destination directory.");
          }
        }
        // This loop runs only after the check above has passed for the whole archive.
        foreach (ZipEntry entry in zip)
        {
          entry.Extract(dstDirectory,
            ExtractExistingFileAction.OverwriteSilently);
        }
      }
    }

    private static bool isInsideDirectory(string baseDir, string entryName)
    {
      string root = baseDir.TrimEnd(
        Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      // For root "C:\out", entry "../x.txt" resolves to "C:\x.txt" and is rejected; adding the
      // separator before StartsWith also rejects siblings such as "C:\output".
      string target = Path.GetFullPath(Path.Combine(
        root + Path.DirectorySeparatorChar,
        entryName.Replace('/', Path.DirectorySeparatorChar))).TrimEnd(
        Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      return string.Equals(target, root, StringComparison.OrdinalIgnoreCase)
        || target.StartsWith(root + Path.DirectorySeparatorChar,
          StringComparison.OrdinalIgnoreCase);
    }
    
    public static string[] ListFiles(
      string zipFileName)
    {
      using (ZipFile zip = createZipFileForRead(zipFileName))
      {
        List<string> ret = new List<string>();
        foreach (ZipEntry entry in zip)
        {
          if (!entry.IsDirectory)
          {
            ret.Add(entry.FileName.Replace('/', '\\'));
          }
        }
        return ret.ToArray();
      }
    }
    
    public static void UnzipSingleFile(
      string targetFileNameInArchive,
      string targetFileNameInFileSystem,
      string zipFileName)
    {
      using (ZipFile zip = createZipFileForRead(zipFileName))
      {
        ZipEntry entry = zip[targetFileNameInArchive];
        if (entry == null)
        {
          throw new FileNotFoundException(
            "Entry '" + targetFileNameInArchive + "' is not in the archive.");
        }
        // CreateNew throws if the target already exists, and because the entry lookup runs first,
        // a missing entry creates no file.
        using (Stream output = new FileStream(
          targetFileNameInFileSystem,
          FileMode.CreateNew, FileAccess.Write))
        {
          entry.Extract(output);
        }
      }
    }
    
    /**
     * Creates a new ZipWrapper. The zip-file will not be loaded
     * by this constructor. Use one of the zip-methods to perform
     * an operation on a zip-file.
     */
    public ZipWrapper() {}
  }
}
