/*
 * Static helpers that wipe directory trees while sparing listed entries. MakeUpperCaseList builds
 * the uppercase lists that both DeleteDirectory overloads expect, because they uppercase each path
 * or name before looking it up. The first overload matches full file paths and removes emptied
 * folders bottom-up. The second matches bare file names and relative folder names, and only
 * deletes files. Failures go to MpsGlobals.Error and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MaPSetup.CodeBehind.Classes;

namespace MaPSetup
{
  public static class Objects
  {
    /// <summary>
    /// A null array or a null element throws inside the try, so the error is logged and null is
    /// returned instead of a list.
    /// </summary>
    public static List<string> MakeUpperCaseList(string[] vyjimky)
    {
      try
      {
        List<string> upperVyjimky = new List<string>(vyjimky.Length);
        foreach (string vyjimka in vyjimky)
        {
          upperVyjimky.Add(vyjimka.ToUpper());
        }

        return upperVyjimky;
      }
      catch (Exception e)
      {
        MpsGlobals.Error(e);
        return null;
      }
    }

    /// <summary>
    /// Smaže adresář i s podadresáři. U souborů je samozřejmě nastaveno, že mohou být smazány
    /// </summary>
    /// <param name="p_target_dir">Adresář, který se má smazat</param>
    /// <param name="upperVyjimky">Cesty souborů velkými písmeny, které se nemají smazat</param>
    public static void DeleteDirectory(string p_target_dir, List<string> upperVyjimky)
    {
      try
      {
        string[] files = Directory.GetFiles(p_target_dir);
        string[] dirs = Directory.GetDirectories(p_target_dir);
        bool nemazatelne = false;

        foreach (string file in files)
        {
          // The match is on the full path exactly as Directory.GetFiles returns it, so exceptions
          // must be uppercased and built from the same root string as p_target_dir.
          if (upperVyjimky != null && upperVyjimky.Count > 0 && upperVyjimky.Contains(file.ToUpper()))
          {
            nemazatelne = true;
          }
          else
          {
            // Attributes are reset first so that read-only files can be deleted too.
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
          }
        }

        foreach (string dir in dirs)
        {
          DeleteDirectory(dir, upperVyjimky);
          // A subfolder that survives its own recursive call still holds a kept file, so this
          // folder must survive as well; one kept file therefore keeps every ancestor.
          if (Directory.Exists(dir)) nemazatelne = true;
        }

        // A non-recursive delete is enough, because every file and every emptied subfolder is
        // already gone at this point.
        if (!nemazatelne)
          Directory.Delete(p_target_dir, false);
      }
      catch (Exception e)
      {
        // An exception stops work at this level only; the parent then still finds this folder and
        // keeps its own folder too.
        MpsGlobals.Error(e);
      }
    }
    /// <summary>
    /// Only files are deleted here; folders themselves are left in place, including emptied ones.
    /// </summary>
    public static void DeleteDirectory(string p_target_dir, List<string> upperVyjimkyFiles, List<string> upperVyjimkyDirs)
    {
      try
      {
        DirectoryInfo di = new DirectoryInfo(p_target_dir);
        FileInfo[] files = di.GetFiles();
        string[] dirs = Directory.GetDirectories(p_target_dir);

        foreach (var file in files)
        {
          string fileName = file.Name;
          // File exceptions are compared by bare name, so an entry CONFIG.XML spares a file of
          // that name in every folder of the tree.
          if (!(upperVyjimkyFiles != null && upperVyjimkyFiles.Count > 0 && upperVyjimkyFiles.Contains(fileName.ToUpper())))
          {
            File.SetAttributes(file.FullName, FileAttributes.Normal);
            File.Delete(file.FullName);
          }

        }

        foreach (string dir in dirs)
        {
          // Folder exceptions are names relative to the current level, with both sides uppercased;
          // an entry LOG skips any subfolder called LOG at any depth, together with all its
          // content.
          if (!(upperVyjimkyDirs != null && upperVyjimkyDirs.Count > 0 && upperVyjimkyDirs.Exists(x => dir.ToUpper() == System.IO.Path.Combine(p_target_dir, x).ToUpper())))
          {
            DeleteDirectory(dir, upperVyjimkyFiles, upperVyjimkyDirs);
          }

        }

      }
      catch (Exception e)
      {
        MpsGlobals.Error(e);
      }
    }
  }
}
