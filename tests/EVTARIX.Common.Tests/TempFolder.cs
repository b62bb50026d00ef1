/*
 * Creates a GUID-named folder under the temp path for each test; File writes text files into it
 * and Dispose deletes it with everything inside.
 */
using System;
using System.IO;

/// <summary>A fresh folder under the temp path, deleted after the test.</summary>
public sealed class TempFolder : IDisposable
{
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());

    public TempFolder() { Directory.CreateDirectory(Path); }

    public string File(string name, string text)
    {
        string fileName = System.IO.Path.Combine(Path, name);
        // This lets name include subfolders; for a plain name it is the folder itself.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
        System.IO.File.WriteAllText(fileName, text);
        return fileName;
    }

    public void Dispose() { Directory.Delete(Path, true); }
}
