/*
 * Switches the loader's text, account buttons and progress bar on and off, and turns each login
 * button into a stored login type followed by a login attempt in the loader scene.
 */
using UnityEngine;

// The loader screen: a text, the account choice and a progress bar.
public class UILoader : UIBase
{
	public UILabel lblText;
	public GameObject goAccount;
	public UISprite sprProgress;

	public void HideAll()
	{
		lblText.gameObject.SetActive(false);
		goAccount.SetActive(false);
		sprProgress.gameObject.SetActive(false);
	}

	public void SetText(string text)
	{
		lblText.gameObject.SetActive(true);
		lblText.text = text;
	}

	public void ShowAccount(bool show)
	{
		goAccount.SetActive(show);
	}

	public void ShowProgressBar(bool show)
	{
		sprProgress.gameObject.SetActive(show);
	}

	public void SetProgressValue(float value)
	{
		// The value is a fill fraction from 0 to 1, e.g. 0.5 fills half the bar.
		sprProgress.fillAmount = value;
	}

	public void OnGuest()
	{
		Login(LoginType.Guest);
	}

	public void OnGoogle()
	{
		Login(LoginType.Google);
	}

	public void OnFacebook()
	{
		Login(LoginType.Facebook);
	}

	void Login(LoginType type)
	{
		// The type is stored first, so it is already set when TryLogin runs.
		LocalInfo.loginType = type;
		SyriRelSingleton<SceneManager>.Instance.GetScene<SceneLoader>().TryLogin();
	}
}
