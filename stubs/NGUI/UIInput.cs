// Stands in for NGUI's UIInput: a text field. While it is the selected object (UICamera.selectedObject), the
// characters typed each frame (Input.inputString) are added to its value up to characterLimit, Backspace deletes
// the last one and Return runs onSubmit; each change of the value runs onChange. UIInput.current is the field whose
// delegates are running. Its label shows the value, or defaultText while the value is empty and it is not selected.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>The field whose onChange/onSubmit delegates are running.</summary>
	public static UIInput current;

	/// <summary>The field being typed into.</summary>
	public static UIInput selection;

	public UILabel label;
	/// <summary>The most characters the value takes; 0 for no limit.</summary>
	public int characterLimit;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private string mValue = "";
	[SerializeField] private string mDefaultText = "";

	[NonSerialized] private bool mInitDone;
	[NonSerialized] private int mSelectFrame = -1;

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	/// <summary>What the label shows while the value is empty and the field is not selected.</summary>
	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value)
			{
				if (UICamera.selectedObject != gameObject) UICamera.selectedObject = gameObject;
			}
			else if (isSelected || UICamera.selectedObject == gameObject)
			{
				Deselect();
			}
		}
	}

	/// <summary>The game's addition: takes the focus away from the field (nothing stays selected).</summary>
	public void Deselect()
	{
		if (selection == this) selection = null;
		if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		UpdateLabel();
	}

	/// <summary>Runs the onSubmit delegates, with current set to this field.</summary>
	public void Submit()
	{
		EventDelegate.Execute(onSubmit, ref current, this);
	}

	private void ExecuteOnChange()
	{
		EventDelegate.Execute(onChange, ref current, this);
	}

	private void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null && string.IsNullOrEmpty(mDefaultText)) mDefaultText = label.text;
	}

	protected void Start()
	{
		Init();
		UpdateLabel();
	}

	protected void OnDisable()
	{
		if (selection == this) selection = null;
	}

	protected void OnSelect(bool isSelected)
	{
		if (isSelected)
		{
			if (!enabled) return;
			Init();
			selection = this;
			// Keys of the frame that selected the field belong to what selected it.
			mSelectFrame = Time.frameCount;
		}
		else if (selection == this)
		{
			selection = null;
		}
		UpdateLabel();
	}

	protected void Update()
	{
		if (selection != this || !enabled) return;
		if (UICamera.selectedObject != gameObject)
		{
			selection = null;
			UpdateLabel();
			return;
		}
		if (mSelectFrame == Time.frameCount) return;

		string typed = Input.inputString ?? "";
		bool backspaceTyped = false;
		bool returnTyped = false;
		string v = mValue;
		foreach (char c in typed)
		{
			if (c == '\b')
			{
				backspaceTyped = true;
				if (v.Length > 0) v = v.Substring(0, v.Length - 1);
			}
			else if (c == '\n' || c == '\r')
			{
				returnTyped = true;
			}
			else if (!char.IsControl(c))
			{
				if (characterLimit <= 0 || v.Length < characterLimit) v += c;
			}
		}
		if (!backspaceTyped && Input.GetKeyDown(KeyCode.Backspace) && v.Length > 0) v = v.Substring(0, v.Length - 1);
		value = v;

		if (returnTyped || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			UICamera.ConsumeSubmit();
			Submit();
		}
	}

	private void UpdateLabel()
	{
		Init();
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue) && selection != this) label.text = mDefaultText;
		else label.text = mValue;
	}
}
