// Stand-in for Photon PUN's Photon.MonoBehaviour: a MonoBehaviour with a photonView shortcut.
namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		private PhotonView _photonView;

		/// <summary>The PhotonView on this GameObject (looked up once).</summary>
		public PhotonView photonView
		{
			get
			{
				if (_photonView == null)
				{
					_photonView = PhotonView.Get(this);
				}
				return _photonView;
			}
		}
	}
}
