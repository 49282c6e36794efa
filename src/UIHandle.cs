/*
 * Wraps one screen prefab: loading instantiates it once, inactive, under the UI root. Show
 * activates it and calls its UIBase.OnShow, Hide calls OnHide and then deactivates it, and Destroy
 * drops the object so that the next use loads it again. The content flag marks the screens that
 * HideContentsUI hides.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

// One screen of UIManager: made hidden from its prefab under the kept UI root.
public class UIHandle
{
	public string prefab;
	public Type type;
	public bool content;
	public GameObject gameObject;
	public bool isLoading;

	public UIHandle(string prefab, Type type, bool content = true)
	{
		this.prefab = prefab;
		this.type = type;
		this.content = content;
	}

	public void LoadAsync()
	{
		if (gameObject != null)
			return;

		// Loading is synchronous; the loaded asset may be a component or a GameObject, and in
		// either case its game object is kept.
		Object o = Object.Instantiate(Resources.Load("UI/" + prefab, type));
		gameObject = o is Component ? ((Component)o).gameObject : (GameObject)o;
		gameObject.name = prefab;
		gameObject.SetActive(false);
		gameObject.transform.SetParent(TSingleton<UIManager>.Instance.root.transform, false);
	}

	public IEnumerator Show(object custom = null)
	{
		LoadAsync();
		gameObject.SetActive(true);
		UIBase ui = gameObject.GetComponent<UIBase>();
		if (ui != null)
			ui.OnShow(custom);
		// The returned enumerator waits while isLoading is set; a caller that ignores it still
		// gets the screen shown at once.
		return WaitLoading();
	}

	IEnumerator WaitLoading()
	{
		while (isLoading)
			yield return null;
	}

	public void Hide()
	{
		// Hiding a screen that was never loaded or is already hidden does nothing and skips
		// OnHide.
		if (IsVisible() == false)
			return;

		UIBase ui = gameObject.GetComponent<UIBase>();
		if (ui != null)
			ui.OnHide(null);
		gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		return gameObject != null && gameObject.activeSelf;
	}

	public T GetComponent<T>() where T : Component
	{
		// Getting a component loads the screen if needed but leaves it hidden.
		LoadAsync();
		return gameObject.GetComponent<T>();
	}

	public void Destroy()
	{
		if (gameObject != null)
			Object.Destroy(gameObject);
		gameObject = null;
	}
}
