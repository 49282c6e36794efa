using UnityEngine;

// A pawn's move toward a point at a speed, a step per frame.
public class PawnMove
{
	public bool forced, moving;
	public Vector3 target;
	public float speed;

	public void Begin(Vector3 target, float speed, bool forced)
	{
		this.target = target;
		this.speed = speed;
		this.forced = forced;
		moving = true;
	}

	// Returns true on the frame the pawn arrives.
	public bool Step(Transform t)
	{
		if (!moving)
			return false;
		t.position = Vector3.MoveTowards(t.position, target, speed * Time.deltaTime);
		if (t.position != target)
			return false;
		moving = forced = false;
		return true;
	}
}
