/// <summary>
/// A component that writes and reads its own network state. NetView hands it the stream when it
/// is the observed component of the view.
/// </summary>
public interface ISerializable
{
	void OnSerialize(GenericStream stream, GenericNetworkMessageInfo info);
}
