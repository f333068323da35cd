using System.Collections.Generic;

/// <summary>
/// What NetworkManager calls on each registered GenericSettings.
/// </summary>
public interface IGenericSettings
{
	void OnRoomPropertiesChanged();

	void SetPropertiesLive();

	void RecievePropertiesUpdate(Dictionary<int, object> genericStagedChanges);
}
