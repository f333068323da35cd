// Stand-in for smaller UnityEngine types the game uses: TextAsset, WWW (there is no web here: every request
// ends at once with an error) and the UnityEngine.SocialPlatforms namespace (imported, nothing used from it).
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly string _text;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			_text = text ?? "";
		}

		public string text
		{
			get { return _text; }
		}

		public byte[] bytes
		{
			get { return Encoding.UTF8.GetBytes(_text); }
		}

		public override string ToString()
		{
			return _text;
		}
	}

	// A web request. No network is reached: the request is done at once and reports an error.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url)
		{
			this.url = url;
			error = "Cannot resolve destination host";
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	// The namespace is imported by the game; this is the one type here.
	public enum UserState
	{
		Online = 0,
		OnlineAndAway = 1,
		OnlineAndBusy = 2,
		Offline = 3,
		Playing = 4
	}
}

namespace UnityEngine
{
	// Not an engine type: puts the statics of this part of the stand-in back to their start values, for a run
	// that starts afresh (Engine.Reset).
	internal static class StandInData
	{
		internal static void Reset()
		{
			Random.InitState(Random.DefaultSeed);
			Cursor.Reset();
			QualitySettings.Reset();
			AudioListener.Reset();
			Gizmos.color = Color.white;
		}
	}
}
