using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Makes an object repooleable.
/// 
/// This needs to be on objects that will be pooled (so the pool can call functions on it)
/// </summary>
public class Poolable : MonoBehaviour
{
	/// <summary>
	/// Raised when this object is unpooled. This is to allow scripts to setup this item without having to do it per Instantiate
	/// </summary>
	public Action OnUnpool;

	/// <summary>
	/// Raised at the end of Awake.
	/// Due to scripts running after it, there is no guarantee what gets done in Awake is done at this point, so use this instead
	/// </summary>
	public Action OnEnabledDelayed;

	/// <summary>
	/// The shared queue of this object's prefab; it is null when the object was made without a
	/// pool.
	/// </summary>
	private Queue<GameObject> _pool;

	public void SetPool(Queue<GameObject> getPool)
	{
		_pool = getPool;
	}

	/// <summary>
	/// Deactivates before enqueuing, so an object in the queue is always inactive and parked under
	/// the pool.
	/// </summary>
	public void Repool()
	{
		gameObject.SetActive(false);
		transform.parent = ObjectPool.PoolParent;

		_pool.Enqueue(gameObject);
	}

	public void Unpool()
	{
		gameObject.SetActive(true);
		// Detached at the scene root, so the caller sets position and parent after Retrieve.
		transform.parent = null;

		if (OnUnpool != null)
		{
			OnUnpool();
		}
	}

	protected void OnEnable()
	{
		// Runs on every activation, including each Unpool, so OnEnabledDelayed fires one frame
		// after each reuse.
		StartCoroutine(EnableDelayed());
	}

	private IEnumerator EnableDelayed()
	{
		yield return null;
		if (OnEnabledDelayed != null)
		{
			OnEnabledDelayed();
		}
	}
}
