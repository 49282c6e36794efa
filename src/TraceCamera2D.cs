using UnityEngine;

// Keeps its camera over the target, lagging by the battle's CameraSmooth (0: tight).
public class TraceCamera2D : MonoBehaviour
{
	public Transform target;

	void Update()
	{
		if (target == null)
			return;
		Vector3 pos = target.position;
		pos.z = transform.position.z;
		transform.position = Vector3.Lerp(transform.position, pos, 1f - GameInfo.battleInfo.CameraSmooth);
	}
}
