/*
 * Wraps a single read-only FileStream for a path, opened on demand and released by Close or the
 * finalizer. Open closes any earlier stream first and records the path only on success; GetLength,
 * GetData and GetHash all go through that one stream. GetData returns the whole file, or null when
 * nothing is open, the file is empty, or it is too long for an int-sized array.
 */
using System;
using System.IO;

public class PatchStream
{
    private string _fullPathName;
    private FileStream _fileStream;

    public PatchStream()
    {
        _fullPathName = string.Empty;
        _fileStream = null;
    }

    public PatchStream(string fullPathName)
    {
        _fullPathName = fullPathName;
        _fileStream = null;
    }

    ~PatchStream()
    {
        Close();
    }

    public bool Open()
    {
        // With the parameterless constructor the stored path is empty, so this returns false.
        return Open(_fullPathName);
    }

    public bool Open(string fullPathName)
    {
        if (string.IsNullOrEmpty(fullPathName))
        {
            return false;
        }
        if (!File.Exists(fullPathName))
        {
            return false;
        }
        // If opening then fails, no stream is left open and the previous path stays recorded.
        Close();
        try
        {
            _fileStream = File.OpenRead(fullPathName);
        }
        catch (Exception)
        {
            return false;
        }
        _fullPathName = fullPathName;
        return true;
    }

    public void Close()
    {
        if (null == _fileStream)
        {
            return;
        }
        _fileStream.Close();
        _fileStream = null;
    }

    public string GetHash()
    {
        return Util.GetHash(_fileStream);
    }

    public long GetLength()
    {
        if (null == _fileStream)
        {
            return 0;
        }
        return _fileStream.Length;
    }

    public byte[] GetData()
    {
        if (null == _fileStream)
        {
            return null;
        }
        if (_fileStream.Length <= 0)
        {
            return null;
        }
        if (_fileStream.Length >= int.MaxValue)
        {
            return null;
        }
        byte[] ret = null;
        // The reader leaves _fileStream open, rewound for the hash or a later read, until Close.
        using (BinaryReader binaryReader = new BinaryReader(_fileStream, System.Text.Encoding.UTF8, true))
        {
            ret = binaryReader.ReadBytes((int)_fileStream.Length);
            _fileStream.Position = 0;
        }
        return ret;
    }
}
