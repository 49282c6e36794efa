using UnityEngine;

// A screen's component: UIHandle.Show/Hide call OnShow/OnHide.
public class UIBase : MonoBehaviour
{
	public virtual void OnShow(object custom)
	{
	}

	public virtual void OnHide(object custom)
	{
	}

	// NGUI anchors the panels to the screen; the stand-in has no layout to anchor.
	public void SetPanelAnchors(GameObject go)
	{
	}

	public void InitAnchor(GameObject go)
	{
	}
}
