/*
 * Shows short messages for one player as a stack of labels: new ones appear at the top, older ones
 * move down, and each fades out after a delay. The player's OnShowMessage event calls ShowMessage,
 * which takes a label from the pool, places it and queues it. Each message starts a timed removal.
 * When more than three are shown, the oldest fades at once, and a counter cancels one pending
 * timed removal so the queue is not dequeued twice. Faded labels are cleared, deactivated and
 * pushed back onto a pool shared by every display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMessageDisplay : MonoBehaviour
{
	public GameObject messagePrefab;

	/// <summary>
	/// Static, so a label recycled by one player's display can be reparented under another display.
	/// </summary>
	private static readonly Stack<UILabel> MessagePool = new Stack<UILabel>();
	private UIWidget _uiWidget;
	private Queue<UILabel> _messages = new Queue<UILabel>();
	private int _skippedMessageRemoves;
	private Player _player;

	public UIFont openSansLight;
	public UIFont openSansRegular;

	public float removeDelayFirst = 2f;
	public float removeDelayAdditional = 0.6f;

	public float spacing = -1.1f;

	void Awake()
	{
		_uiWidget = GetComponent<UIWidget>();
	}

	UILabel GetPooledMessage()
	{
		UILabel message = null;
		// Destroyed Unity objects compare equal to null, so they are popped and dropped until a
		// live label turns up or the pool is empty.
		while (message == null && MessagePool.Count > 0)
			message = MessagePool.Pop();

		if (message != null)
		{
			message.gameObject.SetActive(true);
			message.transform.parent = transform;
		}
		else
		{
			GameObject obj = (GameObject)Instantiate(messagePrefab);
			message = obj.GetComponent<UILabel>();
			message.transform.parent = transform;
			message.transform.localScale = messagePrefab.transform.localScale;
		}

		return message;
	}

	void Repool(UILabel obj)
	{
		obj.text = string.Empty;
		obj.gameObject.SetActive(false);
		MessagePool.Push(obj);
	}

	public void Init(Player player)
	{
		_player = player;
		_player.OnShowMessage += ShowMessage;


		if (LobbyController.partyMode != PartyMode.NoPoints && !(GameSystem.gameMode is Juggernaut))
		{
			// Only labels sitting in the shared pool right now are restyled; GetPooledMessage does
			// not restyle labels it hands out.
			foreach (var message in MessagePool)
			{
				if (message == null)
				{
					continue;
				}
				UISprite backgroundSprite = message.GetComponentInChildren<UISprite>();
				if (backgroundSprite != null)
				{
					backgroundSprite.color = Color.black;
				}

				if (!I2.Loc.LocalizationManager.UsingAsianLanguage)
				{
					message.bitmapFont = openSansLight;
				}
			}
		}
	}

	protected void OnDestroy()
	{
		if (_player != null)
		{
			_player.OnShowMessage -= ShowMessage;
		}
	}

	private void ShowMessage(string message)
	{
		if (transform == null)
		{
			return;
		}

		UILabel label = GetPooledMessage();
		label.text = message.ToUpper();

		// Set label position
		Vector3 pos = _uiWidget.localCorners[1];
		// Corner 1 of an NGUI widget is its top-left, so the new label starts at the widget's top
		// edge.
		label.transform.localPosition = new Vector3(0f, pos.y, 0f);

		// Reset defaults
		if (GameSystem.Instance.players.Length > 4)
		{
			label.width = 400;
			label.fontSize = 20;
		}
		else
		{
			label.width = 500;
			label.fontSize = 30;
		}

		if (GameSystem.gameMode is Juggernaut)
		{
			if (_player.IsJuggernaut)
			{
				GetComponentInChildren<UISprite>().color = new Color(1, 0, 0.32941177468264f);
			}
			else
			{
				GetComponentInChildren<UISprite>().color = Color.black;
			}

			if (!I2.Loc.LocalizationManager.UsingAsianLanguage)
			{
				label.bitmapFont = _player.IsJuggernaut ? openSansRegular : openSansLight;
			}
		}

		foreach (var l in _messages)
		{
			// Each older label drops by the new label's height plus 30 units, so the newest one
			// always sits on top.
			l.transform.localPosition += -Vector3.up * (label.height + 20) - Vector3.up * 10;
		}

		_messages.Enqueue(label);

		// When a fourth message arrives, the oldest fades immediately. The counter makes the next
		// RemoveDelayed to expire skip its dequeue, so removals stay matched to queued labels.
		if (_messages.Count > 3)
		{
			_skippedMessageRemoves++;
			Repool();
		}
		StartCoroutine(RemoveDelayed());
	}

	IEnumerator RemoveDelayed()
	{
		// The count is read when the wait starts, after this message was queued and any overflow
		// dequeued. With the defaults, a lone message waits 2.6 s and one queued behind two others
		// waits 3.8 s.
		yield return new WaitForSeconds(removeDelayFirst + removeDelayAdditional * _messages.Count);

		if (_skippedMessageRemoves > 0)
			_skippedMessageRemoves--;
		else
			Repool();
	}

	void Repool()
	{
		StartCoroutine(FadeOutMessageAndRepool());
	}

	IEnumerator FadeOutMessageAndRepool()
	{
		UILabel label = _messages.Dequeue();
		var anim = label.GetComponent<TweenAlpha>();
		anim.PlayForward();
		// Wait until animation appears to be done
		yield return new WaitForSeconds(0.25f);
		anim.ResetToBeginning();

		Repool(label);
	}

	public void HideMessages()
	{
		if (_messages == null)
		{
			return;
		}
		foreach (UILabel msg in _messages)
		{
			msg.gameObject.SetActive(false);
		}
	} 
}
