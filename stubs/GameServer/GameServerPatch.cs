// Stands in for the patch server's list: a request for Patches.txt in a folder gets the list made from that folder's
// files at that moment (Version, then name, size and hash, CRLF), so it always matches the files served.
using System;
using System.IO;
using System.Net;
using System.Text;

public partial class GameServer
{
	bool ServePatchList(HttpListenerContext ctx, string path)
	{
		string dir = Path.GetDirectoryName(path);
		if (Path.GetFileName(path) != "Patches.txt" || !Directory.Exists(dir))
			return false;
		string[] files = Array.FindAll(Directory.GetFiles(dir, "*", SearchOption.AllDirectories), f => Path.GetFileName(f) != "Patches.txt");
		Array.Sort(files, StringComparer.Ordinal);
		DateTime newest = DateTime.UnixEpoch;
		StringBuilder lines = new StringBuilder();
		foreach (string f in files)
			using (FileStream fs = File.OpenRead(f))
			{
				if (File.GetLastWriteTimeUtc(f) > newest)
					newest = File.GetLastWriteTimeUtc(f);
				lines.Append(Path.GetRelativePath(dir, f).Replace('\\', '/') + "\t" + fs.Length + "\t" + Util.GetHash(fs) + "\r\n");
			}
		ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("Version\t" + (int)(newest - DateTime.UnixEpoch).TotalSeconds + "\r\n" + lines));
		ctx.Response.Close();
		return true;
	}
}
