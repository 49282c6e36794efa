using System;
using System.Collections;
using UnityEngine;

// The message box: a text and an OK button, or no button and a close after some seconds.
public class UIMsgBox : UIBase
{
	public UILabel lblText;
	public GameObject btnOk;

	public Action onOk;
	public bool counting { get; private set; }
	bool closeOnOk;

	public void Set(string text, Action onOk, bool closeOnOk, float closeAfter)
	{
		StopAllCoroutines();
		lblText.text = text;
		this.onOk = onOk;
		this.closeOnOk = closeOnOk;
		counting = closeAfter > 0f;
		btnOk.SetActive(closeAfter <= 0f);
		if (closeAfter > 0f)
			StartCoroutine(CloseAfter(closeAfter));
	}

	IEnumerator CloseAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		OnOk();
	}

	public void OnOk()
	{
		Action a = onOk;
		onOk = null;
		counting = false;
		if (closeOnOk)
			TSingleton<UIManager>.Instance.msgBox.Hide();
		if (a != null)
			a();
	}
}
