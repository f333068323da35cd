/*
 * Cycles four materials through fully saturated, fully bright hues each frame, starting a quarter
 * turn apart so the four colours stay evenly spaced around the colour wheel.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
	private float h1;

	private float h2;

	private float h3;

	private float h4;

	public Material mat1;

	public Material mat2;

	public Material mat3;

	public Material mat4;

	public float rateOfChange = 1f;

	private void Start()
	{
		this.h1 = 0f;
		this.h2 = 0.25f;
		this.h3 = 0.5f;
		this.h4 = 0.75f;
	}

	private void Update()
	{
		// Each frame adds 0.001 divided by rateOfChange and wraps at 1, so with rateOfChange 2 a
		// full cycle takes 2000 frames.
		this.h1 += 0.001f / this.rateOfChange;
		this.h1 %= 1f;
		this.h2 += 0.001f / this.rateOfChange;
		this.h2 %= 1f;
		this.h3 += 0.001f / this.rateOfChange;
		this.h3 %= 1f;
		this.h4 += 0.001f / this.rateOfChange;
		this.h4 %= 1f;
		this.mat1.color = new HSBColor(this.h1, 1f, 1f, 1f).ToColor();
		this.mat2.color = new HSBColor(this.h2, 1f, 1f, 1f).ToColor();
		this.mat3.color = new HSBColor(this.h3, 1f, 1f, 1f).ToColor();
		this.mat4.color = new HSBColor(this.h4, 1f, 1f, 1f).ToColor();
	}
}
