/*
 * Runs the startup sequence that comes before the lobby. An optional agreement screen leads to
 * Patch, which checks the remote config version against the app, patches and initializes storage,
 * and loads text tables. It then moves to Login or CreateAccount depending on stored account info.
 * TryLogin and TryLoading are called from outside to advance the state. uiLoader is assigned in
 * Patch_Enter and used by every later state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;
public class SceneLoader : SceneBase
{
	/// <summary>
	/// Null until Patch_Enter assigns it, so CreateAccount, Login and Loading must run after Patch.
	/// </summary>
	UILoader uiLoader = null;
	public AccountLoginResult accountLoginResult { get; set; }
	
	public	SceneLoader() {}

	void Awake()
	{
	}

	void Start()
	{
		StartCoroutine(ResetMemory());
		
		// playAgree is stored before the agreement UI appears. The UI's action, stateChagne, is
		// what moves on to Patch.
		if(LocalInfo.playAgree == false)
		{
			LocalInfo.playAgree = true;
			StartCoroutine(intro_preEnter());
		}
		else
			currentState = SceneLoaderState.Patch;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	private IEnumerator intro_preEnter()
	{
		yield return TSingleton<UIManager>.Instance.agree.Show();
		UIAgree agree = TSingleton<UIManager>.Instance.agree.GetComponent<UIAgree>();
		agree.SetAction(stateChagne);
	}
	
	private void stateChagne()
	{	
		currentState = SceneLoaderState.Patch;
	}
	private IEnumerator Patch_Enter()
	{	
		
		// regular 1
		TSingleton<UIManager>.Instance.loader.LoadAsync();
		TSingleton<UIManager>.Instance.nickName.LoadAsync();
		TSingleton<UIManager>.Instance.gmNotice.LoadAsync();
		Tm.LoadText();
		// The UI loads are only started; waiting on the loader's Show lets it be used right away.
		yield return TSingleton<UIManager>.Instance.loader.Show();
		
		uiLoader = TSingleton<UIManager>.Instance.loader.GetComponent<UILoader>();
		uiLoader.HideAll();
		uiLoader.SetText(Tm.Text("T_UI_LOADER_CONNECTING"));

		UIManager.Fade(FadeType.In, 0.5f);
		yield return new WaitForSeconds(0.5f);
		
		// make url
		string patchUrl = string.Format("{0}/{1}", Defines.cdn, Util.GetPlatformName());
		
		string localPath = string.Format("{0}/Data", Application.persistentDataPath);
		
		WWW www = new WWW(Defines.configPath);
		yield return www;
			// A download error or a body shorter than 3 bytes shows a retry dialog wired to
			// PatchManager.OnRetry and ends this coroutine. The length check also keeps the 3-byte
			// skip below from going negative.
			if (!string.IsNullOrEmpty(www.error) || www.bytes.Length < 3)
			{
				UIManager.Verify(Tm.Text("T_ERROR_CANT_CONNECT_PATCH_SERVER", false), PatchManager.OnRetry, false);
				yield break;
			}

			// 다운로드 했을때 3byte가 앞에 붙어있기 때문에 그것을 삭제하고 보여줘야 한다.
			string jsonData = System.Text.Encoding.UTF8.GetString(www.bytes,3,www.bytes.Length-3);


			// The config is a JSON array whose first element is an object. That object's
			// "AOSApkVar" value must equal Application.version exactly, or the market message box
			// appears and loading stops. If the key is missing, the dictionary lookup throws.
			List<object>jsonDatas = JsonConvert.DeserializeObject<List<object>>(jsonData);
			Dictionary<string, object> datas = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonDatas[0].ToString());
			
			if(Application.version != datas["AOSApkVar"].ToString())
			{
				// 버젼이 다름
				UIManager.ShowMsgBox(MsgBoxType.Verify, Tm.Text("T_UI_GOTO_MARKET_FOR_UPDATE"), _OnExit, false);
				yield break;
			}
		// Storage.Initialize uses the same localPath only after PatchManager reports isDone.
		SyriRelSingleton<PatchManager>.Instance.PatchStart(patchUrl, localPath, "Patches.txt");
		while(SyriRelSingleton<PatchManager>.Instance.isDone == false)
			yield return null;
		Storage.AssetOperation operation;
		// initialize
		operation = SyriRelSingleton<Storage>.Instance.Initialize(localPath, string.Empty);
		yield return StartCoroutine(operation);
		// load text
		yield return StartCoroutine(Tm.LoadAll());
		while(Tm.completed == false)
			yield return null;
		
		// Stored account info leads to Login; without it, the account UI is shown.
		if(LocalInfo.hasAccountInfo() == true)
			currentState = SceneLoaderState.Login;
		else
			currentState = SceneLoaderState.CreateAccount;
	}
	
	private void _OnExit()
	{
		// market에 접속하도록
		Application.Quit();
		Application.OpenURL (Defines.marketUrl);
	}
	
	private IEnumerator CreateAccount_Enter()
	{
		uiLoader.HideAll();
		uiLoader.ShowAccount(true);
		
		yield return null;
	}
	
	private IEnumerator Login_Enter()
	{	
		uiLoader.ShowAccount(false);

		// Login reuses an open lobby connection; otherwise it opens a front connection to
		// Defines.host and Defines.port.
		if (SyriRelNetBase<NetLobby>.Instance.IsConnected() == true)
			SyriRelNetBase<NetLobby>.Instance.Send_Login();
		else
			SyriRelNetBase<NetFront>.Instance.Connect(Defines.host, Defines.port, 0);
		
		yield break;
	}
	
	private IEnumerator Loading_Enter()
	{
		uiLoader.HideAll();
		uiLoader.ShowProgressBar(true);
		uiLoader.SetText(Tm.Text("T_UI_LOADER_LOADING"));
		SyriRelSingleton<SceneManager>.Instance.GotoLobby(true);
		
		yield break;
	}
	
	public void TryLogin()
	{
		// Only Guest, Google and Facebook move to Login; any other login type leaves the state
		// unchanged.
		switch (LocalInfo.loginType)
		{
			case LoginType.Guest:
			case LoginType.Google:
			case LoginType.Facebook:
				currentState = SceneLoaderState.Login;
				break;
			default:
				break;
		}

	}

	public void TryLoading()
	{
		currentState = SceneLoaderState.Loading;
	}
}
