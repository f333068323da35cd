using UnityEngine;
using System.Collections.Generic;

public class BombBase : MonoBehaviour {

	public int connectedPlayer = 0;
	public GameObject explosionPrefab;
	public readonly List<Player> players = new List<Player> ();
	public AudioClipContainer explosionSound;

	private float _countdownTimer = 0;
	private Player _bombPlanter;
	private MeshRenderer _meshRenderer;
	private readonly HashSet<int> _bombsReset = new HashSet<int> ();
	private int _bomb = -1;
	private bool _remoteArming = false;
	private float _remoteArmingProgress = 0f;

	public GameObject visualBomb;
	
	//Only kinda useful for host if the connected player isn't in the game
	public Player Owner { get; private set; }
	
	public Player BombPlanter
	{
		get
		{
			return _bombPlanter;
		}
	}
	
	public float BombProgress { get; private set; }
	public int BombCountdown { get; private set; }
	public bool Arming { get; private set; }

	protected void Awake() {
		_meshRenderer = GetComponentInChildren<MeshRenderer>();
	}
	
	protected void Start()
	{
		BaseManager.Register(this);
		Deactivate();
		
		// -1 means no bomb planted; 0 means the fuse just ran out.
		BombCountdown = -1;

		GameSystem.Instance.OnStartGame += OnStartGame;
		GameSystem.Instance.OnPlayerDisconnected += OnPlayerDisconnected;
	}

	private void OnPlayerDisconnected() {
		//Simple cleanup to make sure to never try to affect null players
		for (int i = 0; i < players.Count; i++) {
			// Stepping i back after RemoveAt keeps the next entry from being skipped.
			if (players[i] == null) {
				players.RemoveAt(i);
				i--;
			}
		}
	}

	void OnStartGame()
	{
		HookUpToPlayer();
	}
	
	//After loading no player might exist, so we need to keep retrying to get one
	void HookUpToPlayer()
	{
		//If the gameMode uses teams the owner should be the team instead
		if (GameSystem.gameMode.info.useTeams){
			Owner = null;
			//Look for a player with that team
			foreach (Player otherPlayer in GameSystem.Instance.players){
				if (otherPlayer != null && otherPlayer.team == connectedPlayer){
					Owner = otherPlayer;
					_meshRenderer.material.color = Owner.LobbyCharacter.teamColor;
					break;
				}
			}
		} else {
			//connectedPlayer is a player ID, so simply find that player in the list
			//However it is possible that that player already left
			//So do a null check
			if (GameSystem.Instance.players.Length <= connectedPlayer){
				Owner = null;
			} else {
				Owner = GameSystem.Instance.players[connectedPlayer];
				if (Owner != null){
					_meshRenderer.material.color = Owner.col;
				}
			}
		}
	}
	
	protected void OnEnable()
	{
		//In the editor it might happen that OnEnable is called before anything else.
		//To prevent this from causing an error check for this here
		if (GameSystem.Instance == null || GameSystem.Instance.players == null) {
			return;
		}
		HookUpToPlayer();
	}

	protected void OnDisable()
	{
		// Remove takes players out of the list, so the first entry is removed until none remain;
		// this also unsubscribes their events.
		while (players.Count > 0)
			Remove(players[0]);
	}

	//Internal function to make this more approachable
	private void Deactivate()
	{
		gameObject.SetActive(false);
		//Simple little trick to unload the base prefab when unneeded
		//Without this, the bases wouldn't disappear for a client who doesn't own them
		//But also wouldn't need their objects unloaded
		//Since that's done by Photon when the object that gets removed isn't owned by the client
		BaseManager.Deactivate(this);
		
		// Players still inside lose any interaction prompt from this base.
		foreach (Player player in players)
			player.PlayerInteractManager.ClearInteraction(this);
	}
	
	protected void Update() {
		bool arming = false;
		bool armingDisarming = false;

		//It's possible that the bomb plants before it knows its owner
		//So wait until they are connected
		if (Owner == null && GameSystem.gameMode.info.useTeams) {
			foreach (Player otherPlayer in GameSystem.Instance.players){
				if (otherPlayer != null && otherPlayer.team == connectedPlayer){
					Owner = otherPlayer;
					break;
				}
			}
		}
		
		//Nullcheck to make sure to never error
		if (Owner == null) {
			//Tell CTF to respawn the bomb
			if (_bomb != -1 && CaptureTheFunController.Instance != null) {
				CaptureTheFunController.Instance.ResetPickup(_bomb);
			}
			_bomb = -1;
			Deactivate();
			return;
		}
		
		foreach (Player player in players)
		{
			//Null check yet again since this is never reset
			if (player == null || !player.IsLocal || !player.PlayerInput.IsInteracting())
				continue;
			
			//First check for a bomb 
			//Make sure to check that there isn't another bomb running
			//If there is another bomb and this one detonates that causes a chain bomb
			//While that's nice have it not happen for now
			//Since it also confuses collision and ownership
			if (CaptureTheFunController.Instance != null)
			{
				if (CaptureTheFunController.Instance.WithWeapon != null){
					//Only detect this check if the player is somehow not on the same team
					//The reason why we don't check the legacy friendly thing here is since if you take the bomb away from your own team for some reason it should detonate
					//(Plus that way you can decide what to do with the bomb)
					foreach (Player playerWithWeapon in CaptureTheFunController.Instance.WithWeapon){
						// Arming needs no fuse running (countdown -1 idle or 0 expired) and a
						// non-friendly carrier.
						if (player == playerWithWeapon && BombCountdown <= 0 && !IsFriendly(playerWithWeapon)) {
							//Only allow one player to arm the base
							if (!arming) {
								// Progress is a 0..1 fraction; with baseArmTime 3 it gains about
								// 1/3 per second held and arms once it passes 1.
								BombProgress += Time.deltaTime / GameSystem.gameMode.info.baseArmTime;
								player.PlayerInteractManager.SetProgress(BombProgress);
								if (BombProgress > 1) {
									ArmBase(player);
								} else {
									armingDisarming = true;
								}
							}
							arming = true;
						}
					}
				}
				
				if (IsFriendly(player) && BombCountdown > 0) {
					BombProgress += Time.deltaTime / GameSystem.gameMode.info.baseDisarmTime;
					player.PlayerInteractManager.SetProgress(BombProgress);
					if (BombProgress > 1) {
						DisarmBase(player);
					} else {
						armingDisarming = true;
					}
					arming = true;
				}
			}
		}

		// Without anyone holding, progress decays at one unit per second regardless of arm or
		// disarm time.
		if (!arming && BombProgress > 0) {
			BombProgress -= Time.deltaTime;
		}

		//Update the other players based on the current progress of the remote player
		if (_remoteArming && _remoteArmingProgress < 1) {
			// Remote progress is simulated locally with the same duration as the remote player's
			// action, so other clients see roughly matching bars without syncing every frame.
			_remoteArmingProgress += Time.deltaTime / (BombCountdown > 0 ? GameSystem.gameMode.info.baseDisarmTime : GameSystem.gameMode.info.baseArmTime);
			foreach (Player player in players) {
				if (player == null || player.IsLocal) {
					continue;
				}
				// Remote bar shown only to the side doing the current action: defenders while a
				// fuse runs (disarming), attackers while it doesn't (arming); everyone else gets
				// -1 to hide it.
				if (IsFriendly(player) == BombCountdown > 0) {
					player.PlayerInteractManager.SetProgress(_remoteArmingProgress);
				} else {
					player.PlayerInteractManager.SetProgress(-1);
				}
			}
		} else if (_remoteArmingProgress > 0) {
			_remoteArmingProgress -= Time.deltaTime;
			foreach (Player player in players) {
				if (player == null || player.IsLocal) {
					continue;
				}
				if (player.PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.ArmBase || player.PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.DisarmBase) {
					player.PlayerInteractManager.SetProgress(-1);
				}
			}
		}
		
		// The arming state is only sent when it changes, not every frame.
		if (armingDisarming != Arming)
		{
			BaseManager.Instance.BaseIsArming(this, armingDisarming);
			Arming = armingDisarming;
		}
		
		// The fuse pauses while anyone, local or remote, is arming or disarming, so a disarm in
		// progress cannot be beaten by the countdown.
		if (BombCountdown > 0 && !armingDisarming && !_remoteArming)
		{
			_countdownTimer -= Time.deltaTime;
			if (_countdownTimer <= 0)
			{
				// Adding 1 instead of resetting keeps leftover time, so frame hitches don't
				// stretch a second; e.g. timer -0.02 becomes 0.98.
				_countdownTimer += 1;
				BombCountdown--;
				
				BaseManager.Tick(this);

				// Only the owner's client triggers the explosion, then broadcasts it through
				// Explode, so it happens once.
				if (BombCountdown == 0 && Owner.IsLocal)
				{
					Explode(_bombPlanter);
				}
			}
		}
	}
	
	public bool IsFriendly(Player carrier)
	{
		// Owner must not be null here; callers in Update only reach this after the owner null
		// check.
		return Owner == carrier || (GameSystem.gameMode.info.useTeams && Owner.team == carrier.team);
	}
	
	//Called by both the base when its owner has planted, and a player has called it
	public void DisarmBase(Player player)
	{
		visualBomb.SetActive(false);
		if (player.IsLocal) {
			// Only the client doing the disarm sends the new state; remote clients reach this
			// through that message and must not echo it.
			BaseManager.Instance.SetBaseState(this, false, player, -1);
		}
		_bombPlanter = null;
		BombCountdown = -1;
		_countdownTimer = 0;

		BaseManager.Tick(this);

		foreach (Player other in players) {
			other.PlayerInteractManager.ClearInteraction(this);
			//If that player has the bomb let them arm it again
			if (!IsFriendly(other) && CaptureTheFunController.Instance.HasPickup(other)) {
				other.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.ArmBase, null, this, .1f);
			}
		}
		
		if (_bomb != -1 && CaptureTheFunController.Instance != null) {
			CaptureTheFunController.Instance.ResetPickup(_bomb);
		}
		
		AudioManager.Instance.PlayDisarmSound();
		// Cleared after ResetPickup so the bomb index is used before being forgotten.
		_bomb = -1;
		BombProgress = 0;
	}
	
	public void ArmBase(Player player, int bomb = -1)
	{
		visualBomb.SetActive(true);
		_bombPlanter = player;
		// Countdown is in whole seconds; _countdownTimer holds the fraction of the current second.
		BombCountdown = GameSystem.gameMode.info.baseFuseDuration;
		_countdownTimer = 1;

		BaseManager.Tick(this);

		if (player.IsLocal) {
			//Disable the weapon for remote clients
			//Only disable for local carriers since the other cases are handeled
			_bomb = CaptureTheFunController.Instance.DisablePickup(player);
		} else {
			_bomb = bomb;
		}

		if (player.IsLocal) {
			BaseManager.Instance.SetBaseState(this, true, player, _bomb);
		}
		
		foreach (Player other in players) {
			other.PlayerInteractManager.ClearInteraction(this);
			if (IsFriendly(other)) {
				other.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.DisarmBase, null, this, .1f);
			}
		}
		
		AudioManager.Instance.PlayArmSound();
		BombProgress = 0;
	}
	
	//Called when a bomb knows it will bomb
	public void Explode(Player player)
	{
		//Send the explosion to everyone else
		if ((Owner != null ? Owner.IsLocal : NetworkManager.IsAuthority)) {
			BaseManager.Instance.DetonateBase(this, player);
		}
		
		visualBomb.SetActive(false);
		// ResetBomb is hooked only for the kills below, and _bombsReset stops a bomb from being
		// reset twice during them.
		CaptureTheFunController.Instance.OnAppear += ResetBomb;
		_bombsReset.Clear();
		
		bool alreadyReset = false;
		//Force kill all other players inside this base
		for (int i = 0; i < players.Count; i++)
		{
			Player affectedPlayer = players[i];
			// Everyone but the owner is hit, but only on the owner's client to avoid duplicate
			// kills.
			if (affectedPlayer != Owner && Owner != null && Owner.IsLocal)
			{
				affectedPlayer.GotHit(player, transform.position, true);
				//In this case this player belonged to the affected player, so remove it
				if (!players.Contains(affectedPlayer))
					i--;
			} else {
				alreadyReset = true;
			}
		}
		
		//If we need to do team checks do it here
		if (GameSystem.gameMode.info.useTeams)
		{
			//Kill each player on the same team
			foreach (Player otherPlayer in GameSystem.Instance.players)
			{
				if (otherPlayer != null && Owner != null && otherPlayer.team == Owner.team)
				{
					// Lives are zeroed before the hit so the whole team is eliminated, not just
					// respawned.
					otherPlayer.livesRemaining = 0;
					if (otherPlayer != Owner){
						otherPlayer.GotHit(player, transform.position, true);
					}
				}
			}
		}
		
		if (player != null && player.IsLocal)
			player.ScoreUp(GameSystem.gameMode.info.baseDestroyScore, true);
		
		if (!alreadyReset)
			CaptureTheFunController.Instance.OnAppear -= ResetBomb;
		
		//Kill them, but only if it's still existing (not killed by TheFun yet)
		if (Owner != null) {
			Owner.livesRemaining = 0;
			if (Owner.IsLocal){
				if (Owner.Alive){
					//Don't count toward kill since otherwise immediately after you exploded,
					//You gain (the same amount of points * 2 + 1) as the base destroyed costs you
					Owner.GotHit(player, transform.position, true);
				} else {
					Owner.ShowEliminatedPopup();
				}
			}
		}
		
		if (alreadyReset)
			CaptureTheFunController.Instance.OnAppear -= ResetBomb;
		
		//Take self off the list of bases covering the weapon
		Deactivate();

		// Counts bases still active, and bombs still in play elsewhere (planted in other bases,
		// carried or lying on the map).
		int bombsActive = 0;
		int bombsPresent = 0;
		foreach (BombBase bomb in BaseManager.Bombs){
			if (bomb.gameObject.activeSelf) bombsActive++;
			if (bomb._bomb != -1 && bomb != this) bombsPresent ++;
		}

		//Prevent the weapon from respawning if there are still more active atomic bombs on the map
		//Which is the case once this one detonates
		for (int i = 0; i < CaptureTheFunController.Instance.Pickup.Length; i++) {
			if (CaptureTheFunController.Instance.WithWeapon[i] != null || CaptureTheFunController.Instance.Pickup[i].gameObject.activeSelf) bombsPresent ++;
		}
		
		ObjectPool.Retrieve(explosionPrefab, transform.position, Quaternion.identity);
		explosionSound.Play();
		
		print ("Bombs left = " + bombsPresent + ", bases = " + bombsActive);
		// The bomb only respawns if there are fewer than half as many bombs as active bases and
		// more than one base remains; e.g. 4 bases and 1 bomb left respawns, 2 bases never drop
		// below 1.
		if (bombsPresent < bombsActive / 2 && bombsActive > 1 && NetworkManager.IsAuthority)
		{
			print ("Resetting bomb");
			CaptureTheFunController.Instance.ResetPickup(_bomb);
		}
		else
		{
			print ("Not resetting bomb due to reducing count");
		}
		_bomb = -1;
	}
	
	private void ResetBomb(CaptureTheFunPickup bomb, int bombInd)
	{
		// One bomb index may appear several times while players die; it is only reset once.
		if (!_bombsReset.Contains(bombInd))
		{
			_bombsReset.Add (bombInd);
			CaptureTheFunController.Instance.ResetPickup(bombInd);
		}
	}
	
	protected void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponent<Player>();
		// The contains check keeps a player with several colliders from being added and subscribed
		// twice.
		if (player != null && !players.Contains(player))
		{
			players.Add(player);
			player.OnDeath += OnPlayerDeath;
			player.OnGrabPickup += OnGrabPickup;

			// Defenders get the disarm prompt while a fuse is running; enemy carriers get the arm
			// prompt while it isn't.
			if (BombCountdown > 0 && IsFriendly(player)) {
				player.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.DisarmBase, null, this, .1f);
			} else if (CaptureTheFunController.Instance.HasPickup(player) && !IsFriendly(player) && BombCountdown <= 0) {
				player.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.ArmBase, null, this, .1f);
			}
		}
	}

	/// <summary>
	/// When someone picks up the bomb while already inside, they are offered arming without having
	/// to re-enter.
	/// </summary>
	private void OnGrabPickup() {
		foreach (Player player in players) {
			if (!IsFriendly(player) && BombCountdown <= 0 && CaptureTheFunController.Instance.HasPickup(player)) {
				player.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.ArmBase, null, this, .1f);
			}
		}
	}

	private void OnPlayerDeath(Player player)
	{
		Remove(player);
	}

	protected void OnTriggerExit(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if (player != null && players.Contains(player))
		{
			Remove(player);
		}
	}

	public void Remove(Player player)
	{
		players.Remove(player);
		player.OnDeath -= OnPlayerDeath;
		player.OnGrabPickup -= OnGrabPickup;
		player.PlayerInteractManager.ClearInteraction(this);
	}

	public void SetArmingFromRemote(bool arming) {
		_remoteArming = arming;
		foreach (Player player in players) {
			if (player.IsLocal) {
				continue;
			}
			// Only the side matching the current remote action gets the prompt and synced
			// progress.
			if (IsFriendly(player) == BombCountdown > 0) {
				player.PlayerInteractManager.SetInteraction(BombCountdown <= 0 ? PlayerInteractManager.Interaction.ArmBase : PlayerInteractManager.Interaction.DisarmBase, null, this, 0.1f);
				player.PlayerInteractManager.SetProgress(_remoteArmingProgress);
			}
		}
	}
}
