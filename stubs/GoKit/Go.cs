// Stand-in for GoKit's Go, GoTween, GoTweenChain and GoTweenConfig: property tweens that really run.
// Go.to starts a tween at once; a hidden, kept-alive "GoKit" object advances every running tween in
// its Update by Time.deltaTime (scaled time): the delay first, then the eased change over the
// duration, then the exact end value. A tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	private static Go _instance;

	private static readonly List<AbstractGoTween> Tweens = new List<AbstractGoTween>();

	/// <summary>Tweens the config's properties of target from their current values to the given ones.</summary>
	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (_instance == null)
		{
			GameObject holder = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(holder);
			_instance = holder.AddComponent<Go>();
		}
		if (!Tweens.Contains(tween))
		{
			Tweens.Add(tween);
		}
	}

	internal static void removeTween(AbstractGoTween tween)
	{
		Tweens.Remove(tween);
	}

	protected void Update()
	{
		if (_instance != this)
		{
			return;
		}
		foreach (AbstractGoTween tween in Tweens.ToArray())
		{
			if (!tween.update(Time.deltaTime))
			{
				Tweens.Remove(tween);
			}
		}
	}

	protected void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			Tweens.Clear();
		}
	}
}

public abstract class AbstractGoTween
{
	public bool isComplete { get; protected set; }

	public bool isDestroyed { get; private set; }

	/// <summary>Advances the tween; false once it is finished or destroyed.</summary>
	internal abstract bool update(float deltaTime);

	/// <summary>Stops the tween where it is; it never runs again.</summary>
	public void destroy()
	{
		isDestroyed = true;
		Go.removeTween(this);
	}
}

public class GoTween : AbstractGoTween
{
	private readonly GoTweenConfig _config;
	private float _elapsed;
	private bool _started;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		_config = config ?? new GoTweenConfig();
	}

	public object target { get; private set; }

	public float duration { get; private set; }

	internal override bool update(float deltaTime)
	{
		if (isDestroyed || isComplete)
		{
			return false;
		}
		UnityEngine.Object unityTarget = target as UnityEngine.Object;
		if (target == null || (unityTarget is object && unityTarget == null))
		{
			destroy();
			return false;
		}
		_elapsed += deltaTime;
		float t = _elapsed - _config.delay;
		if (t < 0f)
		{
			return true;
		}
		if (!_started)
		{
			_started = true;
			foreach (GoTweenProperty property in _config.properties)
			{
				property.prepare(target);
			}
		}
		float amount;
		if (duration <= 0f || t >= duration)
		{
			amount = 1f;
			isComplete = true;
		}
		else
		{
			amount = GoTweenUtils.easeFunctionForType(_config.easeType)(t, 0f, 1f, duration);
		}
		foreach (GoTweenProperty property in _config.properties)
		{
			property.apply(target, amount);
		}
		return !isComplete;
	}
}

/// <summary>Tweens run one after another. The game only keeps and destroys chains, so this one holds no tweens.</summary>
public class GoTweenChain : AbstractGoTween
{
	internal override bool update(float deltaTime)
	{
		return false;
	}
}

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();

	public float delay;

	public GoEaseType easeType = GoEaseType.Linear;

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	/// <summary>Tweens a Transform's localScale to endValue (or by endValue when isRelative).</summary>
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(endValue, isRelative, false));
		return this;
	}

	/// <summary>Tweens a Transform's localPosition to endValue (or by endValue when isRelative).</summary>
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(endValue, isRelative, true));
		return this;
	}
}

/// <summary>GoKit's shortcuts on Transform.</summary>
public static class GoKitTweenExtensions
{
	public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
	{
		return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative));
	}
}

/// <summary>One tweened property: a Transform's localScale or localPosition.</summary>
internal class GoTweenProperty
{
	private readonly Vector3 _endValue;
	private readonly bool _isRelative;
	private readonly bool _position;
	private Vector3 _from;
	private Vector3 _to;

	public GoTweenProperty(Vector3 endValue, bool isRelative, bool position)
	{
		_endValue = endValue;
		_isRelative = isRelative;
		_position = position;
	}

	public void prepare(object target)
	{
		Transform transform = AsTransform(target);
		_from = _position ? transform.localPosition : transform.localScale;
		_to = _isRelative ? _from + _endValue : _endValue;
	}

	public void apply(object target, float amount)
	{
		Vector3 value = Vector3.LerpUnclamped(_from, _to, amount);
		if (_position) AsTransform(target).localPosition = value;
		else AsTransform(target).localScale = value;
	}

	private static Transform AsTransform(object target)
	{
		Transform transform = target as Transform;
		if (transform == null && target is GameObject)
		{
			transform = ((GameObject)target).transform;
		}
		if (transform == null)
		{
			throw new ArgumentException("GoKit stand-in: the tween needs a Transform target, not " + target);
		}
		return transform;
	}
}
