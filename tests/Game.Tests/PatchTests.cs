/*
 * Tests the patch download against files served from a per-test temp folder: a full first
 * download, incremental updates and deletions, an unreachable host, a failed file, and the
 * loader's own patch step. Tree turns a folder into one sorted string of relative path and content
 * pairs. The served and local folders can then be compared in a single assertion.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class PatchTests : IDisposable
{
	GameServer server = new GameServer();
	string host = Path.Combine(Path.GetTempPath(), "patchtests-" + Guid.NewGuid().ToString("N"));
	string files;
	string url;

	// a host folder (the served config and a few patch files) served on a free port
	public PatchTests()
	{
		Directory.CreateDirectory(host);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "www", "config.json"), Path.Combine(host, "config.json"));
		// Four files, one of them in a subfolder, make up the first download.
		files = Path.Combine(host, "patch", Util.GetPlatformName());
		Write(Path.Combine(files, "ui"), "ui 1");
		Write(Path.Combine(files, "ui.manifest"), "same");
		Write(Path.Combine(files, "old", "map.manifest"), "same");
		Write(Path.Combine(files, "sound"), "sound 1");
		CoreTests.StartServer(server, host);
		url = Defines.cdn + "/" + Util.GetPlatformName();
	}

	public void Dispose()
	{
		server.Stop();
		Directory.Delete(host, true);
	}

	static void Write(string path, string text)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}

	static string Tree(string dir)
	{
		// Patches.txt is the local record the manager writes, so it is left out; ordinal sorting
		// keeps the order independent of culture and file system.
		return string.Join(" ", Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("Patches.txt"))
			.Select(f => Path.GetRelativePath(dir, f) + "=" + File.ReadAllText(f)).OrderBy(s => s, StringComparer.Ordinal));
	}

	static PatchManager Patch(string url, string local)
	{
		Engine.Clear();
		PatchManager pm = SyriRelSingleton<PatchManager>.Instance;
		pm.PatchStart(url, local, "Patches.txt");
		// On timeout, the assertion message lists the engine errors.
		Assert.True(Engine.Run(() => pm.isDone, 300), string.Join("\n", Engine.errors));
		return pm;
	}

	[Fact]
	public void First_start_downloads_all_and_the_next_only_the_changes()
	{
		CoreTests.Boot();
		string local = Application.persistentDataPath + "/Data";
		PatchManager pm = Patch(url, local);
		Assert.Equal(Directory.GetFiles(files, "*", SearchOption.AllDirectories).Length, pm.completedCount);
		Assert.Equal(1f, pm.progressRate);
		Assert.Equal(Tree(files), Tree(local));

		// An old local time on sound, whose content does not change, checks that the next run
		// leaves the file alone rather than going by file times.
		File.SetLastWriteTimeUtc(Path.Combine(local, "sound"), new DateTime(2000, 1, 1));
		Write(Path.Combine(files, "ui"), "ui 2");
		// A changed file, a new path with spaces, and a deleted subfolder file make up the update.
		Write(Path.Combine(files, "new dir", "a b"), "same");
		File.Delete(Path.Combine(files, "old", "map.manifest"));
		pm.Reset(); // as going back to the first scene does: the same manager patches again
		pm.PatchStart(url, local, "Patches.txt");
		Assert.True(Engine.Run(() => pm.isDone, 300));
		Assert.Equal(3, pm.totalCount);
		Assert.Equal(3, pm.completedCount);
		Assert.Equal(Tree(files), Tree(local));
		// Removing the last file from old also removes the folder locally.
		Assert.False(Directory.Exists(Path.Combine(local, "old")));
		Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(Path.Combine(local, "sound")));
		Assert.StartsWith("Version\t", File.ReadAllText(Path.Combine(local, "Patches.txt")));
		pm.Reset();
		pm.PatchStart(url, local, "Patches.txt");
		// Nothing changed since the last run, so the third patch has no files and is at full
		// progress at once.
		Assert.True(Engine.Run(() => pm.isDone, 300) && pm.totalCount == 0 && pm.progressRate == 1f);
	}

	[Fact]
	public void An_unreachable_host_shows_the_error_and_its_button_exits()
	{
		CoreTests.Boot();
		Engine.Clear();
		Tm.LoadText();
		PatchManager pm = SyriRelSingleton<PatchManager>.Instance;
		// A port from FreePort has no listener, so the download cannot connect.
		pm.PatchStart("http://localhost:" + CoreTests.FreePort() + "/patch", Application.persistentDataPath + "/Data", "Patches.txt");
		Assert.True(Engine.Run(() => UIManager.Instance.msgBox.IsVisible(), 300));
		Assert.Equal(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER"), UIManager.Instance.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.False(pm.isDone);
		Assert.True(Host.Press("UIMsgBox", "OnOk", null));
		Assert.True(Application.isQuitting);
	}

	[Fact]
	public void A_failed_file_download_shows_the_error_and_the_patch_is_not_done()
	{
		CoreTests.Boot();
		Engine.Clear();
		Tm.LoadText();
		PatchManager pm = SyriRelSingleton<PatchManager>.Instance;
		pm.PatchStart(url, Application.persistentDataPath + "/Data", "Patches.txt");
		Assert.True(Engine.Run(() => pm.totalCount > 0, 300));
		// The file is deleted once the file list is known, so its later download fails.
		File.Delete(Path.Combine(files, "ui.manifest"));
		Assert.True(Engine.Run(() => UIManager.Instance.msgBox.IsVisible(), 300));
		Assert.Equal(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER"), UIManager.Instance.msgBox.GetComponent<UIMsgBox>().lblText.text);
		Assert.False(pm.isDone || pm.progressRate == 1f);
	}

	[Fact]
	public void The_loader_shows_the_error_when_the_config_cannot_be_had()
	{
		// This is set before Boot so the loader asks a port with no listener for the config; each
		// constructor's StartServer sets it back for the next test.
		Defines.configPath = "http://localhost:" + CoreTests.FreePort() + "/config.json";
		CoreTests.Boot();
		LocalInfo.playAgree = true;
		Assert.True(Engine.Run(() => UIManager.Instance.msgBox.IsVisible(), 100), string.Join("\n", Engine.errors));
		Assert.Equal(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER"), UIManager.Instance.msgBox.GetComponent<UIMsgBox>().lblText.text);
	}

	[Fact]
	public void The_loader_patches_before_it_goes_on()
	{
		CoreTests.Boot();
		// Cleared prefs and playAgree let the loader run through patching to account creation.
		PlayerPrefs.DeleteAll();
		LocalInfo.playAgree = true;
		Assert.True(Engine.Run(() => SceneManager.Instance.current != null && SceneLoaderState.CreateAccount.Equals(SceneManager.Instance.current.currentState), 100), string.Join("\n", Engine.errors));
		Assert.Equal(Tree(files), Tree(Application.persistentDataPath + "/Data"));
	}
}
