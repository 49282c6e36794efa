/*
 * A component that holds a single target game object.
 */
using UnityEngine;

public class SoundComponent : MonoBehaviour
{
	public GameObject target;
}
