using UnityEngine;

/// <summary>
/// Sits on a UIInput. Deselect takes the focus from the field; setting ForceDisabled does too,
/// and the lobby sets it while its main menu is disabled.
/// </summary>
public class ControllerTextField : MonoBehaviour
{
	private UIInput _input;
	private bool _forceDisabled;

	public bool ForceDisabled
	{
		get { return _forceDisabled; }
		set
		{
			_forceDisabled = value;
			if (value)
			{
				Deselect();
			}
		}
	}

	public void Deselect()
	{
		if (_input == null)
		{
			_input = GetComponent<UIInput>();
		}
		if (_input != null)
		{
			_input.Deselect();
		}
	}
}
