/*
 * Switches scene materials to a colourblind look and back, either by giving whole renderers
 * another material or by putting a pattern texture into existing materials. SetColorblind drives
 * it, and so do Start (when ConventionModeOptions.ColorblindMode is set) and OnDestroy.
 * ColorblindOn makes each enable or disable run once per switch. On the per-material path, the
 * original textures and scales are saved before patching and written back on disable.
 */
using UnityEngine;


public class ColourBlindTextureSwitch : MonoBehaviour
{
	[System.Serializable]
	public class MaterialTilingArray
	{
		public Texture2D pattern;

		public MaterialTiling[] materials;

		/// <summary>
		/// Builds one entry per given material, each starting at tiling 1.
		/// </summary>
		public MaterialTilingArray(Texture2D texture2D, Material[] oMats)
		{
			pattern = texture2D;
			materials = new MaterialTiling[oMats.Length];
			for (int i = 0; i < materials.Length; i++)
			{
				materials[i] = new MaterialTiling {material = oMats[i]};
			}
		}
	}

	[System.Serializable]
	public class MaterialTiling
	{
		public Material material;

		/// <summary>
		/// Multiplies the material's original texture scale while the pattern is shown.
		/// </summary>
		public float tiling = 1;
	}

	public bool combinedMethod;
	public MeshRenderer[] combinedMesh;
	public Material combinedMaterialOG;
	public Material combinedMaterialCB;
	public bool isTemple;

	/// <summary>
	/// On temples, holds the second combined renderer's own material, which disable puts back after
	/// setting every renderer to combinedMaterialOG.
	/// </summary>
	private Material templeOG;

	/// <summary>
	/// Indexed by group and then by material, parallel to materials; filled only on the
	/// per-material path.
	/// </summary>
	private Texture2D[][] _originalTextures;
	private Vector2[][] _originalScales;

	public MaterialTilingArray[] materials = new MaterialTilingArray[4];

	public bool ColorblindOn { get; private set; }


	public void SetColorblind(bool colorblindMode)
	{
		if (colorblindMode)
		{
			EnableColorbline();
		}
		else
		{
			DisableColorblind();
		}
	}

	private void EnableColorbline()
	{
		if (ColorblindOn)
		{
			return;
		}
		ColorblindOn = true;
		if (combinedMethod)
		{
			if (isTemple)
			{
				templeOG = combinedMesh[1].material;
			}
			for (int i = 0; i < combinedMesh.Length; i++)
			{
				combinedMesh[i].material = combinedMaterialCB;
			}
		}
		else
		{
			//These array lookups are obscene....
			_originalTextures = new Texture2D[4][];
			_originalScales = new Vector2[4][];
			// Sizes the arrays for exactly four groups while SetTexture runs for every entry, so
			// materials needs exactly four entries.
			for (int i = 0; i < 4; i++)
			{
				_originalTextures[i] = new Texture2D[materials[i].materials.Length];
				_originalScales[i] = new Vector2[materials[i].materials.Length];
			}
			for (int m = 0; m < materials.Length; m++)
			{
				SetTexture(materials[m], m);
			}
		}
	}

	private void SetTexture(MaterialTilingArray tilingArray, int index)
	{
		for (int j = 0; j < tilingArray.materials.Length; j++)
		{
			Material tempMat = tilingArray.materials[j].material;
			// Saved before being overwritten so ResetTexture can restore it; the cast needs
			// mainTexture to be a Texture2D or null.
			_originalTextures[index][j] = (Texture2D) tempMat.mainTexture;
			_originalScales[index][j] = tempMat.mainTextureScale;
			// With tiling 2 and an original scale of (1, 0.5), the scale becomes (2, 1).
			tempMat.mainTextureScale = tilingArray.materials[j].tiling * _originalScales[index][j];
			tempMat.mainTexture = tilingArray.pattern;
		}
	}

	protected void Start()
	{
		if (ConventionModeOptions.ColorblindMode)
		{
			EnableColorbline();
		}
	}

	protected void OnDestroy()
	{
		DisableColorblind();
	}

	private void DisableColorblind()
	{
		if (!ColorblindOn)
		{
			return;
		}
		ColorblindOn = false;
		if (combinedMethod)
		{
			for (int i = 0; i < combinedMesh.Length; i++)
			{
				combinedMesh[i].material = combinedMaterialOG;
			}
			if (isTemple)
			{
				combinedMesh[1].material = templeOG;
			}
		}
		else
		{
			for (int m = 0; m < materials.Length; m++)
			{
				ResetTexture(materials[m], m);
			}

		}
	}

	private void ResetTexture(MaterialTilingArray tilingArray, int index)
	{
		for (int i = 0; i < tilingArray.materials.Length; i++)
		{
			Material tempMat = tilingArray.materials[i].material;
			tempMat.mainTexture = _originalTextures[index][i];
			tempMat.mainTextureScale = _originalScales[index][i];
		}
	}
}
