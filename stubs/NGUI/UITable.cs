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
			UIWidget w = t.GetComponent<UIWidget>();
			t.localPosition = new Vector3(x, y, t.localPosition.z);
			x += (w != null ? w.width : 0) + padding.x;
			rowHeight = Mathf.Max(rowHeight, (w != null ? w.height : 0) + padding.y);
			if (columns > 0 && ++col >= columns)
			{
				col = 0;
				x = 0;
				y -= rowHeight;
				rowHeight = 0;
			}
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	Vector3 start;

	void Awake()
	{
		start = transform.localPosition;
	}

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
