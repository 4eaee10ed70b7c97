using System.IO;

public static class DirectoryUtils
{
    /// <summary>
    /// フォルダが無ければ、親フォルダも含めて作る
    /// </summary>
    public static void SafeCreateDirectory(string path)
    {
        // CreateDirectory does nothing when the folder is already there
        Directory.CreateDirectory(path);
    }
}
