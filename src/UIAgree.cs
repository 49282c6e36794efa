/*
 * The agreement screen fades in when shown; agreeing hides it first and then runs the stored
 * action, if there is one.
 */
using System;

public class UIAgree : UIBase
{
	Action action;

	public override void OnShow(object custom)
	{
		base.OnShow(custom);
		UIManager.Fade(FadeType.In, 0.5f);
	}

	public void SetAction(Action action)
	{
		this.action = action;
	}

	public void OnAgree()
	{
		TSingleton<UIManager>.Instance.agree.Hide();
		if (action != null)
			action();
	}
}
