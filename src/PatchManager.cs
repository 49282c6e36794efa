// CLASS     : PatchManager
// =============================================================================
// FUNCTION  : Patch Manager for gamebase patch 
//   Perform patch on LocalFile if any modified file on HostFile is found.
//   Use single instance (This should be in Scene); 
//   Proper usage is changing scene to DoPatch scene as Additive
// =============================================================================
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Brings a local patch folder in line with a host by downloading the host's patch list, building a
/// matching list from files on disk, comparing the two, and then deleting, downloading or
/// overwriting local files. PatchStart stores the host URL, local path and list file name, then
/// starts DoPatchesWork. That coroutine runs DownloadServerPatchFile, MakeLocalPatchList,
/// ComparePatchList, DownloadFile and MakeLocalPatchList again, in that order. The host and local
/// lists feed _patchList, whose count drives totalCount and progressRate. Any download or write
/// error sets _isNetworkError, shows a dialog whose callback is OnRetry, and ends the run before
/// isDone is set.
/// </summary>
public class PatchManager : SyriRelSingleton<PatchManager>
{
	/// <summary>
	/// One entry of a patch list. Size and hash are kept as the text read from the list line, so
	/// ComparePatchList compares them as strings. fileMode is INVALID when parsed and is set only
	/// by AddPatchList.
	/// </summary>
	public struct PatchFileInfo
	{
		public string fileName;
		public string fileSize;
		public string fileHash;
        public ePatchFileMode fileMode;
		
		public PatchFileInfo(string name, string size, string hash, ePatchFileMode mode)
		{
			fileName = name;
			fileSize = size;
			fileHash = hash;
            fileMode = mode;
		}
	}
	
    #region INSPECTOR
    #endregion INSPECTOR

    #region PUBLIC

    /// <summary>
    /// URL of the host where patches are downloaded.
    /// </summary>
    public string patchUrl { get; protected set;}

    /// <summary>
    /// Local patch path where patches are downloaded.
    /// </summary>
    public string localPath { get; protected set;}

    /// <summary>
    /// File name of patch list file
    /// </summary>
    public string patchListFilename { get; protected set;}

    /// <summary>
    /// Patch version read from the host patch list
    /// </summary>
    private int _serverVersion = 0;
    /// <summary>
    /// Backed by a field because MakePatchList writes the version through a ref parameter.
    /// </summary>
    public int serverVersion { get{ return _serverVersion; } protected set { _serverVersion = value; } }

    /// <summary>
    /// Get if patch has been completed.
    /// </summary>
    public bool isDone { get; set; }

    /// <summary>
    /// Get total patch file count
    /// </summary>
    public int totalCount
    {
        get { return _patchList.Count; }
    }

    /// <summary>
    /// Get number of patch file has been completed
    /// </summary>
    public int completedCount { get; protected set; }
    
    /// <summary>
    /// Get progress rate
    /// </summary>
    public float progressRate
    {
        // An empty patch list counts as finished (1). For example, 3 completed of 12 entries gives
        // 0.25.
        get { return totalCount == 0 ? 1f : (float)completedCount / (float)totalCount; }
    }
    #endregion PUBLIC

    #region PROTECTED
    /// <summary>
    /// Check if will check network error while patching file
    /// </summary>
    public bool _isNetworkError;
    #endregion PROTECTED

    #region PRIVATE
    /// <summary>
    /// _localPatchList comes from scanning disk, _hostPatchList from the downloaded list, and
    /// _patchList holds the differences to apply. MakePatchList only appends, so these lists grow
    /// across runs unless Reset is called.
    /// </summary>
    private List<PatchFileInfo> _localPatchList = new List<PatchFileInfo>(512);
    private List<PatchFileInfo> _hostPatchList = new List<PatchFileInfo>(512);
    private List<PatchFileInfo> _patchList = new List<PatchFileInfo>(512);

    // File names to find
    private List<string> _searchPatterns  = new List<string>()
    {
        "*.manifest",
        "*." // no extension
    };

	#endregion PRIVATE

    #region UNITY_DELEGATE

    #endregion UNITY_DELEGATE
    #region METHOD
    protected override void Awake()
    {
        base.Awake();
        DontDestroy();
    }

    /// <summary>
    /// Start Patch Manager
    /// </summary>
    public void PatchStart(string patchUrl, string localPath, string patchListFilename)
    {
        this.patchUrl = patchUrl;
        this.patchListFilename = patchListFilename;
        this.localPath = localPath;

        // Every step of the coroutine reads these three values, so they are assigned before it
        // starts.
        StartCoroutine(DoPatchesWork());
    }

    /// <summary>
    /// Reset Patch Manager
    /// </summary>
    public void Reset()
    {
        completedCount = 0;
        isDone = false;
        // Clears the lists so that a following PatchStart does not compare against entries from an
        // earlier run.
        _patchList.Clear(); _hostPatchList.Clear(); _localPatchList.Clear();
    }
    #endregion METHOD
    #region EVENT
    private IEnumerator DoPatchesWork()
    {
        // Get patch file information from the host
        yield return StartCoroutine(DownloadServerPatchFile());

        // Stops before any local file is touched if the host list could not be fetched.
        if (_isNetworkError)
        {
            yield break;
        }

        // By now serverVersion already holds the host's version, so the local list file is written
        // with that version.
        MakeLocalPatchList();

        // 기존에 로컬에 있던 파일 리스트랑 서버 파일 리스트랑 비교해서 Delete, Modify, New 파일을 체크한다.
        ComparePatchList();
        
        // Download patch files
        yield return StartCoroutine(DownloadFile());

        if (_isNetworkError)
        {
            yield break;
        }

        // Rescans after the downloads so the local list file and _localPatchList describe the
        // files now on disk.
        MakeLocalPatchList();
        
        isDone = true;

        yield break;
    }

    IEnumerator DownloadServerPatchFile()
    {
        string weburl = Util.MakePath(patchUrl, patchListFilename);
        // The raw host list is also saved under the same name in the temporary cache;
        // FileMode.Create overwrites it on each run.
        string tempFullPathName = Util.MakePath(Application.temporaryCachePath, patchListFilename);

        using (WWW www = new WWW(weburl))
        {
            yield return www;
            
            // download failed... check network error dialog
            if (!string.IsNullOrEmpty(www.error))
            {
                UIManager.Verify(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER", false),OnRetry,false);
                _isNetworkError = true;
                yield break;
            }

            // Cleared on success so that a failure in an earlier run does not stop this one.
            _isNetworkError = false;
            
            // file copy to local cache path
            using (FileStream cache = new FileStream(tempFullPathName, FileMode.Create, FileAccess.ReadWrite))
                cache.Write(www.bytes, 0, www.bytes.Length);

            // Parses the downloaded text into _hostPatchList and updates _serverVersion from its
            // header line.
            MakePatchList(www.text, _hostPatchList, ref _serverVersion);
        }

yield break;
    }

	IEnumerator DownloadFile()
	{
        string downloadPath = string.Empty;

        // Deletions are handled before any download. The list is not changed inside the loop, so
        // the reverse order only affects the order of the deletes.
        for (int i = _patchList.Count - 1; i >= 0; i--)
        {
            if (_patchList[i].fileMode != ePatchFileMode.DELETE) continue;

            Uri myUri = new Uri(Util.MakePath(localPath, _patchList[i].fileName));
            // Entries whose path resolves outside the folder of the local list file, for example
            // through "../", are skipped and are not counted in completedCount.
            if (!IsInsidePatchFolder(myUri.LocalPath))
                continue;

            DeleteFile(myUri.LocalPath);
            completedCount++;
        }

        for (int i = 0; i < _patchList.Count; i++)
        {
            if ((_patchList[i].fileMode != ePatchFileMode.NEW) && (_patchList[i].fileMode != ePatchFileMode.MODIFY))
                continue;

            Uri myUri = new Uri(Util.MakePath(localPath, _patchList[i].fileName));
            if (!IsInsidePatchFolder(myUri.LocalPath))
                continue;

            // Each path segment is escaped on its own so that the '/' separators survive.
            // EscapeURL writes spaces as '+', so these are turned into %20; for example "Sound
            // Data/a b" becomes "Sound%20Data/a%20b".
            string[] fileInfo = _patchList[i].fileName.Split('/');

            for (int j=0; j<fileInfo.Length; j++)
                fileInfo[j] = WWW.EscapeURL(fileInfo[j]).Replace("+", "%20");

            string fileName = Util.MakePath(fileInfo);
			downloadPath = Util.MakePath(patchUrl, fileName);

            using(WWW www = new WWW(downloadPath))
            {
                // Polls once per frame until the request ends.
                while (!www.isDone)
                    yield return null;

                if (!string.IsNullOrEmpty(www.error))
                {
                    UIManager.Verify(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER", false),OnRetry,false);
                    _isNetworkError = true;
                    yield break;
                }

                // Creates any missing parent folders before the file is written.
                Util.CreateDirectory(Path.GetDirectoryName(myUri.LocalPath));
                try
                {
                    // file copy 
                    using (FileStream fs = new FileStream(myUri.LocalPath, FileMode.Create, FileAccess.ReadWrite))
                        fs.Write(www.bytes, 0, www.bytes.Length);
                }
                catch (IOException e)
                {
                    // A failed write is treated like a network error: the flag is set and the
                    // remaining downloads are abandoned.
                    UIManager.Verify(Tm.Text("T_ERROR_UNKNOWN", false),OnRetry,false);
                    _isNetworkError = true;
                    yield break;
                }
            }

            // Counted only after the file has been written.
            completedCount++;
        }
        yield return null;
	}

    /// <summary>
    /// LocalFile과 HostFile을 비교해서 다른 부분을 찾아 PatchList에 추가한다.
    /// </summary>
	void ComparePatchList()
    {
        // Uses the larger of the two list sizes, so one index can walk both lists in the same
        // loop.
        int count = (_localPatchList.Count > _hostPatchList.Count) ? _localPatchList.Count : _hostPatchList.Count;
        
        // first scan
        if (_localPatchList.Count <= 0)
        {
            // With no local entries at all, every host file is NEW.
            for (int i=0; i< _hostPatchList.Count ; i++)
            {
                AddPatchList(_hostPatchList[i],ePatchFileMode.NEW);
            }
        }
        else
        { // not first scan
            // Find a new file between the local file and the server file. 
            // And find a file to the local file needs to be changed
            int idx = 0;

            // At each index, host entry idx is looked up locally by name (NEW or MODIFY), and
            // local entry idx is looked up on the host (DELETE).
            while (idx < count)
            {
                ePatchFileMode mode = ePatchFileMode.INVALID;

                // New or Modify is substantially the same.
                if (idx < _hostPatchList.Count)
                {
                    var patchData = _localPatchList.Find(delegate(PatchFileInfo data)
                    {
                        return data.fileName == _hostPatchList[idx].fileName;
                    });

                    // Find returns default(PatchFileInfo) when nothing matches. Parsed entries
                    // always have a hash, so a null hash means the file is not present locally.
                    if (patchData.fileHash == null)
                    {
                        mode = ePatchFileMode.NEW;
                    }
                    else if (!(patchData.fileHash.Equals(_hostPatchList[idx].fileHash)) ||
                             !(patchData.fileSize.Equals(_hostPatchList[idx].fileSize)))
                    {
                        // A name present in both lists with a different hash or size string must
                        // be downloaded again.
                        mode = ePatchFileMode.MODIFY;
                    }

                    if (!mode.Equals(ePatchFileMode.INVALID))
                    {
                        AddPatchList(_hostPatchList[idx], mode);
                    }
                }
                
                mode = ePatchFileMode.INVALID;
                
                // Find that needs to be deleted to the file that exists on the local machine.
                if (idx < _localPatchList.Count)
                {
                    var patchData = _hostPatchList.Find(delegate(PatchFileInfo data)
                    {
                        return data.fileName == _localPatchList[idx].fileName;
                    });

                    // A local file with no host entry of the same name gets removed.
                    if (patchData.fileHash == null)
                    {
                        mode = ePatchFileMode.DELETE;
                    }

                    if (!mode.Equals(ePatchFileMode.INVALID))
                    {
                        AddPatchList(_localPatchList[idx], mode);
                    }
                }
                
                idx++;
            }// while
        }
    }

    private bool IsInsidePatchFolder(string path)
    {
        // The root is the fully resolved folder of the local list file. The trailing separator
        // keeps a sibling such as ".../Patches2" from matching ".../Patches". The Ordinal match is
        // case-sensitive.
        string root = Path.GetFullPath(Path.GetDirectoryName(new Uri(Util.MakePath(localPath, patchListFilename)).LocalPath));
        root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Removes the file, then removes its immediate parent folder if that folder is now empty. Only
    /// one level is removed.
    /// </summary>
    void DeleteFile(string path)
    {
        File.Delete(path);

        DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(path));
        FileSystemInfo[] info = directory.GetFileSystemInfos();

        if (info.Length <= 0)
            Directory.Delete(Path.GetDirectoryName(path), true);
    }

    void AddPatchList(PatchFileInfo data, ePatchFileMode state)
    {
        // data is a struct copy, so setting the mode here leaves the entry in the source list
        // unchanged.
        data.fileMode = state;
        // Only the first entry for a given file name is kept; later entries with the same name,
        // such as duplicates in the host list, are ignored.
        int idx = _patchList.FindIndex(delegate(PatchFileInfo equal)
        {
            return equal.fileName == data.fileName;
        });
        
        // add only if the file is not in the list yet (files may share a hash)
        if (idx == -1)
            _patchList.Add(data);
    }

    void MakePatchList(string text, List<PatchFileInfo> list, ref int version)
    {
        // Lines are split on CRLF only. The first line is "Version\t<n>", and each later line is
        // name, size and hash separated by tabs. Lines with too few fields are skipped.
        string[] lines = text.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            string[] info = lines[i].Split(new string[] { "\t" }, System.StringSplitOptions.RemoveEmptyEntries);

            if (i == 0)
            {
                if (info.Length < 2)
                    continue;
                
                try
                {
                    // A version that is not an integer throws here; the exception is swallowed,
                    // and version keeps its previous value.
                    version = System.Convert.ToInt32(info[1]);
                }
                catch (System.Exception e)
                {
                }
            }
            else
            {
                if (info.Length < 3)
                    continue;

                list.Add(new PatchFileInfo(info[0], info[1], info[2], ePatchFileMode.INVALID));
            }
        }
    }

    /// <summary>
    /// Make local patch list
    /// </summary>
    void MakeLocalPatchList()
    {
        // The local list file sits in the patch folder root under the same name as the host list.
        string localFullPath = Util.MakePath(localPath, patchListFilename);
        Uri myUri = new Uri(localFullPath);
        List<string> allFileList = new List<string>(512);// local file path + server filename (i.e.  /Users/Library/../PatchFiles/AndroidP/Patches.txt)

        //local file directory
        string dirPath = Path.GetDirectoryName(myUri.LocalPath);
        Util.CreateDirectory(dirPath);// 방어처리

        // Collects relative paths of the .manifest files and the files with no extension found
        // under the folder.
        GetFileList(Path.GetDirectoryName(myUri.LocalPath), ref allFileList);

        StreamWriter sw;
        string path;

        try
        {
            // If the list file cannot be opened, the method returns and leaves _localPatchList as
            // it was.
            sw = new StreamWriter(myUri.LocalPath);
        }
        catch (IOException ioe)
        {
            return;
        }

        string text = string.Empty;
        //write version
        string line = string.Format("Version\t{0}\r\n", serverVersion);
        // text collects the same lines that are written to the file, so MakePatchList can parse
        // them without reading the file back.
        text += line;
        sw.Write(line);

        for ( int i = 0; i<allFileList.Count; i++ )
        {
            path = Util.MakeFullPathName(dirPath, allFileList[i], string.Empty);

            //local file(PatchStream)
            PatchStream ps = new PatchStream(path);
            // A file that PatchStream cannot open is left out, so a host file with that name would
            // be treated as NEW.
            if (!ps.Open())
            {
                continue;
            }

            // Written in the same tab-separated form as the host list, because ComparePatchList
            // compares size and hash strings exactly.
            line = string.Format("{0}\t{1}\t{2}\r\n", allFileList[i], ps.GetLength(), ps.GetHash());
            text += line;

            sw.Write(line);
            ps.Close();
        }

        sw.Close();

        int version = 0;//dummy
        // The parsed version is thrown away so that the local parse cannot overwrite
        // serverVersion.
        MakePatchList(text, _localPatchList, ref version);
    }
    
    bool GetFileList(string rootPath, ref List<string> fileList)
    {
        // Returns false and leaves fileList unchanged when the root folder does not exist.
        if (Directory.Exists(rootPath) == false)
            return false;

        // Makes one full recursive walk of the tree for each search pattern.
        for (int i = 0; i < _searchPatterns.Count; ++i )
            GetFileList(new DirectoryInfo(rootPath), rootPath, _searchPatterns[i], ref fileList);

        return true;
    }

    void GetFileList(DirectoryInfo directoryInfo, string rootPath, string searchPattern, ref List<string> fileList)
    {
        if (directoryInfo == null)
            return;

		FileInfo[] fileInfo = null;

		// Path.GetExtension gives an empty result for the "*." pattern. In that case all files are
		// listed and only those with no extension are kept: "Patches" is kept and "a.txt" is
		// dropped.
		if (string.IsNullOrEmpty(Path.GetExtension(searchPattern)))
		{
            FileInfo[] allFileInfo = directoryInfo.GetFiles("*.*");
            var extensionlessFiles = new List<FileInfo>();
            for (var i =0; i < allFileInfo.Length; i++)
            {
                string ext = Path.GetExtension(allFileInfo[i].Name);
                if (!string.IsNullOrEmpty(ext))
                    continue;

                extensionlessFiles.Add(allFileInfo[i]);
            }

            fileInfo = extensionlessFiles.ToArray();
        }
        else
            fileInfo = directoryInfo.GetFiles(searchPattern);

        if (fileInfo != null) {
			for (int i = 0; i < fileInfo.Length; ++i) {
				GetFileList(fileInfo[i], rootPath, ref fileList);
			}
        }

        // Recurses into every subfolder with the same pattern and root, so the paths stay relative
        // to the original root.
        DirectoryInfo[] directories = directoryInfo.GetDirectories();
        if (directories != null) {
			for (int i = 0; i < directories.Length; ++i) {
                GetFileList(directories[i], rootPath, searchPattern, ref fileList);
            }
        }
    }

	void GetFileList(FileInfo fileInfo, string rootPath, ref List<string> fileList)
	{
        // Skips any file whose name contains the list file name, so the list file is never listed
        // as a patch file.
        if (fileInfo == null || fileInfo.Name.Contains(patchListFilename))
			return;

        int extPoint = fileInfo.Name.LastIndexOf('.');

        // Cutting at the last dot and then appending Extension rebuilds the original file name.
        string rawName = extPoint < 0? fileInfo.Name : fileInfo.Name.Remove(extPoint);
        string ext = fileInfo.Extension;

        rawName = string.Format("{0}{1}", rawName, ext);
        
		string fileFullPath = Util.MakeFullPathName(fileInfo.DirectoryName, rawName, string.Empty);		
		// Strips rootPath + "/" to get the path relative to the patch folder, which is what the
		// host list uses as a file name.
		string fileIndentPath = Util.RemovePath(fileFullPath, rootPath + "/");
        
		fileList.Add(fileIndentPath);
    }

    #region EVENT
    /// <summary>
    /// Passed as the error-dialog callback. It exits through MainFrame and does not restart the
    /// patch.
    /// </summary>
    public static void OnRetry()
    {
        SyriRelSingleton<MainFrame>.Instance.OnExit();
    }
    #endregion
    #endregion EVENT
}
