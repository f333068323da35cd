/*
 * Has empty Start and Update, so it changes nothing at runtime.
 */
using UnityEngine;


public class UITweenPosition : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
