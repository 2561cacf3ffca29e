/*
 * Chooses an action from the argument count and first flag: three arguments starting with -d
 * extract, two starting with -l list entries plus a count, any other two compress a directory, and
 * anything else prints usage to standard error.
 */
namespace azip
{
  internal class CommandLineInterface
  {
    static void usage()
    {
      System.Console.Error.WriteLine("azip version 0.5");
      System.Console.Error.WriteLine("compress/decompress .zip file by DotNetZip");
      System.Console.Error.WriteLine();
      System.Console.Error.WriteLine("directory compression usage:");
      System.Console.Error.WriteLine("azip ZIP_FILE_NAME TARGET_DIRECTORY");
      System.Console.Error.WriteLine("directory decompression usage:");
      System.Console.Error.WriteLine("azip -d ZIP_FILE_NAME TARGET_DIRECTORY");
      System.Console.Error.WriteLine("listing archive file usage:");
      System.Console.Error.WriteLine("azip -l ZIP_FILE_NAME");
    }
    [System.STAThread]
    static void Main(string[] args)
    {
      /** for decompressing archive file **/
      if(args.Length == 3 && args[0] == "-d")
      {
        // The target directory (args[2]) goes first and the zip name second, unlike the
        // compression call below.
        AZipWrapper.ZipWrapper.UnzipDirectory(args[2], args[1]);
        return;
      }
      /** for listing archive file **/
      if(args.Length == 2 && args[0] == "-l")
      {
        string [] files = AZipWrapper.ZipWrapper.ListFiles(args[1]);
        foreach(string file in files)
        {
          System.Console.WriteLine(file);
        }
        System.Console.WriteLine("contains " + files.Length.ToString() + " files");
        return;
      }
      /** for compressing directory **/
      if(args.Length == 2)
      {
        // This is checked after the -l case, so "-l NAME" is never taken as compressing into a zip
        // named -l.
        AZipWrapper.ZipWrapper.ZipDirectory(args[0], args[1]);
        return;
      }
      /** usage **/
      usage();
    }
  }
}
