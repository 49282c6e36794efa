// Stand-in for NGUI (not available here): table layout, scroll view and its spring.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public int columns;
	public Vector2 padding;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
			if (transform.GetChild(i).gameObject.activeSelf)
				list.Add(transform.GetChild(i));
		return list;
	}

	public void Reposition()
	{
		float x = 0, y = 0, rowHeight = 0;
		int col = 0;
		foreach (Transform t in GetChildList())
		{
			Vector2 size = Size(t);
			t.localPosition = new Vector3(x, y, t.localPosition.z);
			x += size.x + padding.x;
			rowHeight = Mathf.Max(rowHeight, size.y + padding.y);
			if (columns > 0 && ++col >= columns)
			{
				col = 0;
				x = 0;
				y -= rowHeight;
				rowHeight = 0;
			}
		}
	}

	// A child's size: the bounds of the active widgets in its whole hierarchy, each centred on its position.
	static Vector2 Size(Transform t)
	{
		UIWidget[] ws = t.GetComponentsInChildren<UIWidget>();
		float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
		foreach (UIWidget w in ws)
		{
			Vector3 p = t.InverseTransformPoint(w.transform.position);
			x0 = System.Math.Min(x0, p.x - w.width / 2f);
			y0 = System.Math.Min(y0, p.y - w.height / 2f);
			x1 = System.Math.Max(x1, p.x + w.width / 2f);
			y1 = System.Math.Max(y1, p.y + w.height / 2f);
		}
		return ws.Length == 0 ? Vector2.zero : new Vector2(x1 - x0, y1 - y0);
	}
}

public class UIScrollView : MonoBehaviour
{
	Vector3 start;

	void Awake()
	{
		start = transform.localPosition;
	}

	/// <summary>
	/// Unlike NGUI, whose reset moves the view to the start of its content bounds, this stub only
	/// puts back the local position it held at Awake.
	/// </summary>
	public void ResetPosition()
	{
		transform.localPosition = start;
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 8f;

	void Update()
	{
		transform.localPosition = Vector3.Lerp(transform.localPosition, target, strength * Time.deltaTime);
		if ((transform.localPosition - target).sqrMagnitude < 0.0001f)
		{
			transform.localPosition = target;
			enabled = false;
		}
	}
}
