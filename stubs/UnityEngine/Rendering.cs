// Stand-in for UnityEngine's rendering side (Camera, Renderer and its kinds, Material, Shader, Texture,
// Mesh, MeshFilter, Light, Skybox, Terrain, QualitySettings, Screen, Resolution, Cursor, Gizmos): data
// holders that keep what the game sets; nothing is drawn. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0.0196078438f);
		// Normalised viewport rectangle on the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					foreach (Camera c in go.GetComponents<Camera>())
					{
						if (c.isActiveAndEnabled) return c;
					}
				}
				return null;
			}
		}

		// The enabled cameras in the scene, by depth.
		public static Camera[] allCameras
		{
			get
			{
				return Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray();
			}
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
			set
			{
				rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// Camera space: x right, y up, z forward (distance in front of the camera).
		private Vector3 ToCameraSpace(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		private Vector3 FromCameraSpace(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		private float HalfHeightAt(float z)
		{
			if (orthographic) return orthographicSize;
			return z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		// x and y in 0..1 across the camera's rectangle, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = ToCameraSpace(position);
			float halfH = HalfHeightAt(c.z);
			float halfW = halfH * aspect;
			if (halfH == 0f) return new Vector3(0.5f, 0.5f, c.z);
			return new Vector3(0.5f + 0.5f * c.x / halfW, 0.5f + 0.5f * c.y / halfH, c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			Vector3 c = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return FromCameraSpace(c);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(start, transform.forward);
			}
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}

	public class Renderer : Component
	{
		// The materials as assigned (shared with other renderers until .material/.materials copies them).
		[SerializeField]
		private Material[] m_Materials;
		[SerializeField]
		private bool m_Enabled = true;
		// The materials this renderer copied for itself (not serialised: a copy of the renderer makes its own).
		private readonly HashSet<Material> _owned = new HashSet<Material>();

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isVisible
		{
			// Unity's isVisible is true only while some camera actually renders the renderer; this
			// stub reports only whether the renderer is enabled and its object is active in the
			// hierarchy.
			get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		private Material Own(int index)
		{
			Material m = m_Materials[index];
			if (m == null || _owned.Contains(m)) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			m_Materials[index] = copy;
			_owned.Add(copy);
			return copy;
		}

		// This renderer's own copy of its first material, made on first use.
		public Material material
		{
			get { return m_Materials != null && m_Materials.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (m_Materials == null) return new Material[0];
				Material[] result = new Material[m_Materials.Length];
				for (int i = 0; i < m_Materials.Length; i++) result[i] = Own(i);
				return result;
			}
			set { sharedMaterials = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		// Copies the current mesh into the given one (no skinning here: the shape is the shared mesh's).
		public void BakeMesh(Mesh mesh)
		{
			if (mesh == null) return;
			if (sharedMesh != null) mesh.CopyShape(sharedMesh);
			else mesh.Clear();
		}
	}

	public class LineRenderer : Renderer
	{
		[SerializeField]
		private List<Vector3> m_Positions = new List<Vector3>();
		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get { return m_Positions.Count; }
			set { SetVertexCount(value); }
		}

		public void SetVertexCount(int count)
		{
			if (count < 0) count = 0;
			while (m_Positions.Count > count) m_Positions.RemoveAt(m_Positions.Count - 1);
			while (m_Positions.Count < count) m_Positions.Add(Vector3.zero);
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Count)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index)
		{
			return index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public class TrailRenderer : Renderer
	{
		// How long a trail point lives, in seconds.
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

		// The shader of that name (shaders are known by name only here).
		public static Shader Find(string name)
		{
			if (name == null) return null;
			// Unity returns null for a shader name it cannot find, while this stub makes and keeps
			// a new shader for any name that is not null, so Find never fails for a misspelt name.
			if (!Shaders.TryGetValue(name, out Shader s) || Object.IsNull(s))
			{
				s = new Shader();
				s.name = name;
				Shaders[name] = s;
			}
			return s;
		}

		// One id per property name, the same for the whole run.
		public static int PropertyToID(string name)
		{
			if (name == null) name = "";
			if (!PropertyIds.TryGetValue(name, out int id))
			{
				id = PropertyIds.Count + 1;
				PropertyIds[name] = id;
			}
			return id;
		}
	}

	// A material keeps the values set on it, by property.
	public class Material : Object
	{
		private Shader _shader;
		// Colours and vectors are one kind of value (four floats), read either way.
		private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
		private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
		private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
		private readonly Dictionary<int, Vector2> _scales = new Dictionary<int, Vector2>();
		private readonly Dictionary<int, Vector2> _offsets = new Dictionary<int, Vector2>();

		public Material()
		{
			_shader = Shader.Find("Standard");
		}

		public Material(Shader shader)
		{
			_shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			_shader = source._shader;
			name = source.name;
			foreach (KeyValuePair<int, Vector4> p in source._vectors) _vectors[p.Key] = p.Value;
			foreach (KeyValuePair<int, float> p in source._floats) _floats[p.Key] = p.Value;
			foreach (KeyValuePair<int, Texture> p in source._textures) _textures[p.Key] = p.Value;
			foreach (KeyValuePair<int, Vector2> p in source._scales) _scales[p.Key] = p.Value;
			foreach (KeyValuePair<int, Vector2> p in source._offsets) _offsets[p.Key] = p.Value;
		}

		public Shader shader
		{
			get { return _shader; }
			set { _shader = value; }
		}

		private static readonly int ColorId = Shader.PropertyToID("_Color");
		private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

		public Color color
		{
			get { return GetColor(ColorId); }
			set { SetColor(ColorId, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(MainTexId); }
			set { SetTexture(MainTexId, value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale(MainTexId); }
			set { SetTextureScale(MainTexId, value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset(MainTexId); }
			set { SetTextureOffset(MainTexId, value); }
		}

		public bool HasProperty(string propertyName) { return HasProperty(Shader.PropertyToID(propertyName)); }
		/// <summary>
		/// Unity answers from the material's shader, which knows its properties whether or not they
		/// were set; this stub answers only for colours, vectors, floats and textures that were set
		/// on this material, or copied into it from the material it was made from.
		/// </summary>
		public bool HasProperty(int nameID)
		{
			return _vectors.ContainsKey(nameID) || _floats.ContainsKey(nameID) || _textures.ContainsKey(nameID);
		}

		public void SetColor(string propertyName, Color value) { SetColor(Shader.PropertyToID(propertyName), value); }
		public void SetColor(int nameID, Color value) { _vectors[nameID] = value; }
		// A colour never set reads as white, the usual default of colour properties.
		public Color GetColor(string propertyName) { return GetColor(Shader.PropertyToID(propertyName)); }
		public Color GetColor(int nameID) { return _vectors.TryGetValue(nameID, out Vector4 v) ? v : Color.white; }

		public void SetVector(string propertyName, Vector4 value) { SetVector(Shader.PropertyToID(propertyName), value); }
		public void SetVector(int nameID, Vector4 value) { _vectors[nameID] = value; }
		public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }
		public Vector4 GetVector(int nameID) { return _vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero; }

		public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }
		public void SetFloat(int nameID, float value) { _floats[nameID] = value; }
		public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }
		public float GetFloat(int nameID) { return _floats.TryGetValue(nameID, out float f) ? f : 0f; }
		public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }

		public void SetTexture(string propertyName, Texture value) { SetTexture(Shader.PropertyToID(propertyName), value); }
		public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; }
		public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }
		public Texture GetTexture(int nameID) { return _textures.TryGetValue(nameID, out Texture t) ? t : null; }

		public void SetTextureScale(string propertyName, Vector2 value) { SetTextureScale(Shader.PropertyToID(propertyName), value); }
		private void SetTextureScale(int nameID, Vector2 value) { _scales[nameID] = value; }
		public Vector2 GetTextureScale(string propertyName) { return GetTextureScale(Shader.PropertyToID(propertyName)); }
		private Vector2 GetTextureScale(int nameID) { return _scales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one; }

		public void SetTextureOffset(string propertyName, Vector2 value) { SetTextureOffset(Shader.PropertyToID(propertyName), value); }
		private void SetTextureOffset(int nameID, Vector2 value) { _offsets[nameID] = value; }
		public Vector2 GetTextureOffset(string propertyName) { return GetTextureOffset(Shader.PropertyToID(propertyName)); }
		private Vector2 GetTextureOffset(int nameID) { return _offsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero; }
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	/// <summary>A font: a name only (nothing is drawn).</summary>
	public class Font : Object
	{
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];

		public int vertexCount
		{
			get { return vertices.Length; }
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
		}

		// Takes copies of the other mesh's vertices and triangles.
		internal void CopyShape(Mesh source)
		{
			vertices = (Vector3[])source.vertices.Clone();
			triangles = (int[])source.triangles.Clone();
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField]
		private Mesh m_Mesh;
		private bool _ownsMesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; _ownsMesh = false; }
		}

		// This filter's own mesh: a copy of the shared one (or a new empty mesh), made on first use.
		public Mesh mesh
		{
			get
			{
				if (!_ownsMesh || m_Mesh == null)
				{
					Mesh copy = new Mesh();
					if (m_Mesh != null)
					{
						copy.name = m_Mesh.name + " Instance";
						copy.CopyShape(m_Mesh);
					}
					m_Mesh = copy;
					_ownsMesh = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; _ownsMesh = true; }
		}
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public class Terrain : Behaviour
	{
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	// The display: 1920x1080 full screen at the first run, with the usual list of resolutions. The engine keeps the
	// screen mode and resolution between runs in its own preferences: here, its own keys in the PlayerPrefs store.
	public static class Screen
	{
		private static readonly Resolution[] Available =
		{
			Make(1024, 768), Make(1280, 720), Make(1280, 1024), Make(1366, 768), Make(1600, 900),
			Make(1680, 1050), Make(1920, 1080)
		};

		private const string WidthKey = "Engine Screen width";
		private const string HeightKey = "Engine Screen height";
		private const string FullScreenKey = "Engine Screen fullScreen";

		private static Resolution Make(int w, int h)
		{
			return new Resolution { width = w, height = h, refreshRate = 60 };
		}

		public static int width { get { return PlayerPrefs.GetInt(WidthKey, 1920); } }
		public static int height { get { return PlayerPrefs.GetInt(HeightKey, 1080); } }
		/// <summary>
		/// Unity reports the display's own density, and 0 where it cannot tell; this stub always
		/// gives 96.
		/// </summary>
		public static float dpi { get { return 96f; } }

		public static bool fullScreen
		{
			get { return PlayerPrefs.GetInt(FullScreenKey, 1) == 1; }
			set { PlayerPrefs.SetInt(FullScreenKey, value ? 1 : 0); }
		}

		public static Resolution[] resolutions
		{
			get { return (Resolution[])Available.Clone(); }
		}

		public static Resolution currentResolution
		{
			get { return Make(width, height); }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			PlayerPrefs.SetInt(WidthKey, width);
			PlayerPrefs.SetInt(HeightKey, height);
			fullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			// The refresh rate is ignored here, while Unity tries to use it; every resolution in
			// this stub reads back at 60Hz.
			SetResolution(width, height, fullscreen);
		}

		// The old cursor lock: the same state as Cursor.lockState.
		public static bool lockCursor
		{
			get { return Cursor.lockState == CursorLockMode.Locked; }
			set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; }
		}
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

		internal static void Reset()
		{
			visible = true;
			lockState = CursorLockMode.None;
		}
	}

	// Quality levels by name: the game's project has four (its options name levels 0-3 "very low" to "high" and wrap
	// after the fourth), starting at "Normal" at the first run. The engine keeps the chosen one between runs in its own
	// preferences (its own key in the PlayerPrefs store).
	public static class QualitySettings
	{
		private static readonly string[] Names = { "Very Low", "Low", "Normal", "High" };
		private const string LevelKey = "Engine QualitySettings level";

		public static string[] names
		{
			get { return (string[])Names.Clone(); }
		}

		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }

		public static int GetQualityLevel()
		{
			return PlayerPrefs.GetInt(LevelKey, 2);
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			// applyExpensiveChanges is ignored here, and nothing changes but the stored level; in
			// Unity that flag decides whether costly changes such as anti-aliasing are applied at
			// once.
			PlayerPrefs.SetInt(LevelKey, Mathf.Clamp(index, 0, Names.Length - 1));
		}

		internal static void Reset()
		{
			vSyncCount = 1;
			antiAliasing = 0;
		}
	}

	// Editor drawing: nothing is drawn here, the colour is kept.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}
}
