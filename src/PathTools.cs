using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class PathTools
{
    #region SYSTEM
    private static long _getFreeDiskSpace()
    {
        long freespace = -1;

        // Uses a Java object, so this works only on Android.
        AndroidJavaObject stat = new AndroidJavaObject("java.io.File", Application.persistentDataPath);
        try
        {
            // Returns -1 when the call fails.
            freespace = stat.Call <long>("getUsableSpace");
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot get usable free space for dir: " + Application.persistentDataPath);
            Debug.LogException(e);
        }

        return freespace;
    }

    public static long GetFreeDiskSpace()
    {
        return _getFreeDiskSpace();
    }

    #endregion SYSTEM

    #region FILE_MANAGEMENT
    /* Delete directory */
    public static void DeleteDirectory(string path)
    {
        if (! Directory.Exists(path))
            return;

        Directory.Delete(path, true);
    }

    /* Prepare directory for next usage */
    public static void PrepareEmptyDirectory(string path)
    {
        DeleteDirectory(path);

        // Create directory and prepare it for next usage
        CreateDirectoryRecursive(path);
    }

    /* Windows fix - Automatically create folders recursively when needed */
    public static void CreateDirectoryRecursive(string path)
    {
        if (Directory.Exists(path))
            return;

        // Recurses up to an existing ancestor, then creates each level on the way back.
        CreateDirectoryRecursive(Path.GetDirectoryName(path));

        Directory.CreateDirectory(path);
    }

    /* Get directory size in bytes */
    public static long DirectorySize(DirectoryInfo d)
    {
        long size = 0;
        // Add file sizes.
        FileInfo[] fis = d.GetFiles();
        foreach (FileInfo fi in fis)
        {
            size += fi.Length;
        }
        // Add subdirectory sizes.
        DirectoryInfo[] dis = d.GetDirectories();
        foreach (DirectoryInfo di in dis)
        {
            size += DirectorySize(di);
        }
        return size;
    }

    /* When you have a root path and a fullpath you can extract the relative path
     * when convertToFullPath is set it uses Path.GetFullPath, so the current working directory is the project folder
     * Example:  rootPath: Assets/Maps/
     *              path: Assets/Maps/1/2/3/file.txt
     *     returns relativePath: 1/2/3/file.txt
     * */
    public static string RelativePath(string rootPath, string path, bool convertToFullPath = true)
    {
        if (convertToFullPath)
        {
            path     = Path.GetFullPath(path);
            rootPath = Path.GetFullPath(rootPath);
        }
        // A mismatch is only logged; Substring then returns a wrong tail, or throws if path is
        // shorter than rootPath.
        if (!path.StartsWith(rootPath))
            Debug.LogError("File/folder (" + path + ") is not located in root path (" + rootPath + ")");
        return path.Substring(rootPath.Length);
    }
 
    public static string SanitizeFileName(string fileName)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        // Runs of invalid chars become one "_" and leading or trailing invalid chars are dropped,
        // e.g. "a:b?." gives "a_b".
        var sanitizedFileName = string.Join( "_", fileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries) ).TrimEnd('.');
        return sanitizedFileName;
    }

    public static string SanitizeFileNameRegex(string fileName)
    {
        // Keeps only word chars, '-' and '.'; everything else is removed, not replaced.
        string patternStr = @"[^\w\-.]";
        Regex pattern = new Regex(patternStr);
        return pattern.Replace(fileName, string.Empty);
    }

    /* Get file or dir path withou extension */
    public static string GetFilePathWithoutExtension(string filePath)
    {
        return Path.GetDirectoryName(filePath) + "/" + Path.GetFileNameWithoutExtension(filePath)  ;
    }

    public static bool IsSlash(char c)
    {
        return c == '/' || c == '\\';
    }

    public static string GetDirectory(string filePath)
    {
        // Strip eventual trailing slashes
        while (filePath.Length > 0)
        {
            char lastChar = filePath[filePath.Length - 1];

            if (IsSlash(lastChar))
            {
                filePath = filePath.Substring(0, filePath.Length - 1);
            }
            else
            {
                break;
            }
        }

        return System.IO.Path.GetDirectoryName(filePath);
    }

    public static string FixPathSeparators(string path)
    {
        return path.Replace("\\", "/");
    }

    public static bool MarkNoBackupPath(string path)
    {
        return true;
    }

    public static string ComputeFileHash(string filePath) 
    {
        using (MD5 md5 = MD5.Create()) {
            using (FileStream fileStream = File.OpenRead(filePath)) {
                byte[] hash = md5.ComputeHash(fileStream);
                // Gives 32 lowercase hex characters.
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }
    }

    public static string ComputeStrHash(string str) 
    {
        using (MD5 md5 = MD5.Create()) {
            // ASCII encoding turns every non-ASCII char into '?', so such strings can give the
            // same hash.
            byte[] strBytes = System.Text.Encoding.ASCII.GetBytes(str);
            byte[] hash = md5.ComputeHash(strBytes);
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }
    }
    public static void CollectContents(string currentDir, bool recursive, List<string> files, List<string> folders)
    {
        if (recursive)
        {
            foreach (string dirPath in Directory.GetDirectories(currentDir))
            {
                // Subfolders are collected before their parent's files; folder entries end in "/".
                CollectContents(dirPath, recursive, files, folders);
                folders.Add(PathTools.FixPathSeparators(Path.GetFullPath(dirPath) + "/"));
            }
        }
     
        foreach (string filePath in Directory.GetFiles(currentDir))
        {
            files.Add(PathTools.FixPathSeparators(Path.GetFullPath(filePath)));
        }
    }

    public static List<string> CollectFiles(string currentDir, bool recursive)
    {
        List<string> folders = new List<string>();
        List<string> files = new List<string>();
        CollectContents(currentDir, recursive, files, folders);
        return files;
    }

    private static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target, Regex match) {
        if (Directory.Exists(source.FullName)) {
            target.Create();
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                // Creates every subfolder, even one that ends up with no matching files.
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name), match);
            }
            foreach (FileInfo file in source.GetFiles())
            {

                // Check if the file matches
                if(match == null || match.Match(file.Name).Success)
                {
                    // Existing target files are overwritten.
                    file.CopyTo(Path.Combine(target.FullName, file.Name), true);
                }
            }
        }
    }

    public static void CopyFilesRecursively(string source, string target)
    {
        CopyFilesRecursively(new DirectoryInfo(source), new DirectoryInfo(target), null);
    }

    public static void CopyFilesRecursively(string source, string target, Regex match)
    {
        CopyFilesRecursively(new DirectoryInfo(source), new DirectoryInfo(target), match);
    }

    /* Combine 2 or more paths. It has to be used to combine full paths.
     * It cleans double or triple '/' char:
     * 
     * Path.Combine("Apple", "Banana", "Strawberry") -> Apple/Banana/Strawberry
     * 
     * while Path.Combine("Apple", "/Banana", "/Strawberry") -> //Strawberry 
     * 
     * or Path.Combine("Apple/", "Banana", "Strawberry") -> Apple/Banana/Strawberry
     * 
     * while Path.Combine("Apple//", "Banana", "Strawberry") -> Apple//Banana/Strawberry
     * 
     * Don't use Path.Combine function if you wish to combine paths that begin and end with a '/'
     * if you want to use Path.Combine for combining paths then you need to use RemoveTrailingSlash on each node of the path that contains a '/' at the end
     */
    public static string Combine(params string[] paths)
    {
        // Only a slash already at the end of the joined text is checked, so a leading slash on
        // later parts is doubled, e.g. ("a/", "/b") gives "a//b".
        if (paths.Length == 0)
            return null;

        string res = paths[0];

        for (int i = 1; i < paths.Length; i++)
        {
            if (res.EndsWith("/"))
                res += paths[i];
            else
                res = res + "/" + paths[i];
        }

        return res;
    }

    /* Remove trailing ( the last node char ) '/' char */
    public static string RemoveTrailingSlash(string path)
    {
        int l = path.Length;

        // Strips one '/' only, and never a '\\'.
        return l > 0 && path[l - 1] == '/' ? path.Substring(0, l-1) : path;
    }
    #endregion FILE_MANAGEMENT
}
