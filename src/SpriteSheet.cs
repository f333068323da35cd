/*
 * Plays a flipbook by shrinking the main texture to one grid cell and stepping its offset. The
 * renderer stays hidden until StartAnimation, and the frame loop runs only while the renderer is
 * enabled, so Hide also ends it.
 */
using System.Collections;
using UnityEngine;

public class SpriteSheet : MonoBehaviour
{
	private int index;

	public int columns = 2;

	public int rows = 2;

	public float framesPerSecond = 10f;

	public bool animateOnAwake;

	public float speedMult = 1f;

	private Material _material;

	protected void Awake()
	{
		this._material = base.GetComponent<Renderer>().GetCachedMaterial();
	}

	private void Start()
	{
		Vector2 v = new Vector2(1f / (float)this.columns, 1f / (float)this.rows);
		this._material.SetTextureScale("_MainTex", v);
		base.GetComponent<Renderer>().enabled = false;
		if (this.animateOnAwake)
		{
			this.StartAnimation();
		}
	}

	protected void OnEnable()
	{
		if (this.animateOnAwake)
		{
			this.StartAnimation();
		}
	}

	public void StartAnimation()
	{
		base.GetComponent<Renderer>().enabled = true;
		// Stops any running loop first, so a restart does not leave two loops running.
		base.StopAllCoroutines();
		base.StartCoroutine(this.UpdateTiling());
	}

	public void Hide()
	{
		base.GetComponent<Renderer>().enabled = false;
	}

	public void AdvanceFrame()
	{
		this.index++;
		if (this.index >= this.rows * this.columns)
		{
			this.index = 0;
		}
		// With 2 columns and 2 rows, index 3 gives x = 3/2 - 1 = 0.5 and y = 1/2 = 0.5, the cell
		// at column 1, row 1.
		Vector2 offset = new Vector2((float)this.index / (float)this.columns - (float)(this.index / this.columns), (float)(this.index / this.columns) / (float)this.rows);
		this._material.SetTextureOffset("_MainTex", offset);
	}

	private IEnumerator UpdateTiling()
	{
		while (base.GetComponent<Renderer>().enabled)
		{
			this.AdvanceFrame();
			// The delay is 1 / framesPerSecond / speedMult; 10 fps at speedMult 2 waits 0.05 s.
			yield return new WaitForSeconds(1f / this.framesPerSecond / this.speedMult);
		}
		yield break;
	}
}
