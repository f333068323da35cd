/*
 * Applies network state to a player object that is not locally owned, and sends the local player's
 * state. OnSerialize writes or reads alive, position, velocity, yaw and elevation, and the stick
 * input. On receipt it stores the position and rotation offsets plus the time since the last
 * packet. Update then moves the object toward the received state across that interval.
 */
using UnityEngine;

[RequireComponent(typeof(NetView))]
public class NetworkedPlayer : Photon.MonoBehaviour, ISerializable
{
	float _lastTime;
	
	Vector3 _deltaPos;
	float _deltaTime;
	Vector2 _deltaRotation;

	Weapon _weapon;
	PlayerInput _playerInput;
	
	Vector2 _moveInp;
	Moveable _moveable;
	
	Player _player;
	
	public void Awake()
	{
		// Update runs only on remote copies, since the owner's object disables this component.
		if( GetComponent<NetView>( ).IsLocal )
		{
			enabled = false;
		}

		_weapon = GetComponent<Weapon>( );
		_playerInput = GetComponent<PlayerInput>( );
		_moveable = GetComponent<Moveable>( );
		
		_player = GetComponent<Player>( );
		_player.OnRespawn += Respawn;
	}
	
	public void Respawn( Player player )
	{
		_deltaTime = 0;
	}
	
	public void OnSerialize( GenericStream stream, GenericNetworkMessageInfo info )
	{
		if( stream.IsWriting )
		{
			// Send our info.
			bool alive = _player.Alive;
			// The reader must call Serialize in exactly this order and count; fields beyond the
			// alive flag are sent only while alive.
			stream.Serialize( ref alive );
			if( alive )
			{
				Vector3 position = transform.localPosition;
				Vector3 velocity = GetComponent<Rigidbody>( ).velocity;
				Vector2 angles = new Vector2( transform.localRotation.eulerAngles.y, _weapon.Elevation );
				stream.Serialize( ref position );
				stream.Serialize( ref velocity );
				stream.Serialize( ref angles );
				
				Vector2 joystick = _playerInput.LeftStickVector();
				stream.Serialize( ref joystick );
			}
			
		}
		else
		{
			// Recieve info.
			bool alive = false;
			stream.Serialize( ref alive );
			_player.RecievedSomeInput();
			if( alive )
			{
				Vector3 position = Vector3.zero;
				Vector3 velocity = Vector3.zero;
				Vector2 angles = Vector2.zero;
			
				stream.Serialize( ref position );
				stream.Serialize( ref velocity );
				stream.Serialize( ref angles );
				stream.Serialize( ref _moveInp );
				
				_deltaPos = position - transform.position;
				_deltaRotation = angles - new Vector2( transform.localRotation.eulerAngles.y, _weapon.Elevation );
				
				// Wraps the yaw offset into -180..180 so it turns the short way: received 350
				// against current 10 gives 340, which becomes -20.
				while( _deltaRotation.x > 180f )
					_deltaRotation.x -= 360f;
				while( _deltaRotation.x < -180f )
					_deltaRotation.x += 360f;
					
				// When the body is upside down, Rotate about its local Y turns the opposite way in
				// world terms, so the offset's sign is flipped.
				if( transform.up.y < 0 )
					_deltaRotation.x *= -1;
				
				// The correction is spread over the time since the previous packet.
				_deltaTime = Time.time - _lastTime;
				
				GetComponent<Rigidbody>( ).velocity = velocity;
				
				_lastTime = Time.time;
			}
			else
				_deltaTime = 0;
		}
	}
	
	public void Update()
	{
		if( !_player.Alive ) return;
		
		// Stick input counts only if a packet arrived within the last second.
		if( _lastTime >= Time.time - 1.0f )
		{
			_moveable.SetDesiredInput( _moveInp );
		}
		
		
		if( _deltaTime > 0 )
		{
			// Each frame moves the fraction Time.deltaTime/_deltaTime of the remaining offset: an
			// offset of 1 with 0.1 s left and a 0.02 s frame moves 0.2, leaving 0.8 over 0.08 s,
			// so motion stays linear.
			Vector3 deltaPos = _deltaPos * Time.deltaTime / _deltaTime;
			_deltaPos -= deltaPos;
			
			Vector2 deltaRot = _deltaRotation * Time.deltaTime / _deltaTime;
			_deltaRotation -= deltaRot;
			
			_deltaTime -= Time.deltaTime;
			
			transform.localPosition += deltaPos;
			transform.Rotate( 0, deltaRot.x, 0 );
			_weapon.SetElevation( _weapon.Elevation + deltaRot.y );
		}
	}
}
