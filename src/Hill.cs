/*
 * Marks a capture zone whose tint follows who holds it. Trigger enter and exit events keep the
 * list of players inside. UpdateColor works out the owner or a contest from the players standing
 * above the hill's origin, then tints every child renderer. While the hill is active, it reports
 * ownership changes, new contests and each color to HillManager, which also receives the hill in
 * Start. Activate and Deactivate toggle every direct child, and an owner is kept for 1.5 seconds
 * after anyone last stood above the hill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hill : MonoBehaviour {

    /// <summary>
    /// Parallel to _colors: the renderer at index i has its original _TintColor stored at
    /// _colors[i].
    /// </summary>
    private Renderer[] _renderers;
    private Color[] _colors;
    private bool _useTeams;
    /// <summary>List of players currently standing in the hill trigger</summary>
    public List<Player> players = new List<Player>();
    /// <summary>Determines whether AI should run away from this hill, if false, hill will be neutral.</summary>
    public bool supportsAI = true;
    /// <summary>
    /// _lastOwner and _lastIn let the previous owner carry over between updates until 1.5 seconds
    /// pass with no one above the hill.
    /// </summary>
    private Player _lastOwner;
    private float _lastIn;

    private bool _isOwned;

    public bool Contested { get; private set; }

    public Color Color { get; private set; }

    public bool Active { get; private set; }

    /// <summary>
    /// Half of the larger horizontal extent of the collider bounds, or 3 when there is no collider;
    /// bounds of 8 on x and 6 on z give 4.
    /// </summary>
    public float Radius {
        get {
            return this._collider != null ? Mathf.Max(this._collider.bounds.size.x, this._collider.bounds.size.z) / 2f : 3f;
        }
    }

    protected void Awake() {
        // Children are switched on first because GetComponentsInChildren skips inactive objects by
        // default; UpdateColor returns early here because _renderers is still null.
        this.Activate(false);
        this._renderers = GetComponentsInChildren<Renderer>();
        this._collider = GetComponent<Collider>();
        this._colors = new Color[this._renderers.Length];
        for (int i = 0; i < this._renderers.Length; i++) {
            // The shared material's tint is cached as the neutral color, restored whenever the
            // hill turns white.
            this._colors[i] = this._renderers[i].sharedMaterial.GetColor("_TintColor");
        }
        this.Deactivate();
    }

    protected void Start() {
        HillManager.Register(this);
    }

    public void Deactivate() {
        this.Active = false;
        foreach (Transform trans in transform) {
            trans.gameObject.SetActive(false);
        }
    }

    public void Activate(bool useTeams) {
        this.Active = true;
        this._useTeams = useTeams;
        foreach (Transform trans in transform) {
            trans.gameObject.SetActive(true);
        }
        this.UpdateColor();
    }

    public void UpdateColor() {
        if (this._renderers == null) {
            return;
        }
        // Drops players whose objects were destroyed, which compare equal to null in Unity.
        this.players.RemoveAll(player => player == null);
        Color color = Color.white;
        bool isOwned = false, isContested = false;
        Player owner = this._lastOwner;
        if (Time.time - this._lastIn > 1.5F) {
            owner = null;
        }
        int ownerTeam = -1;
        foreach (Player player in this.players) {
            if (player.transform.position.y > transform.position.y) {//above trigger
                this._lastIn = Time.time;
                // The first player above the hill claims it. With teams, teammates keep it owned
                // and the last one seen becomes owner. Anyone else, or any second player without
                // teams, contests the hill and ends the scan.
                if (ownerTeam == -1 || (_useTeams && ownerTeam == player.team)) {
                    ownerTeam = player.team;
                    color = _useTeams ? player.LobbyCharacter.teamColor : player.col;
                    owner = player;
                    isOwned = true;
                } else {
                    color = Color.white;
                    isContested = true;
                    owner = null;
                    break;
                }
            }
        }
        if (Active) {
            // A capture is reported only when the owner changes to a non-null player, and a
            // contest only on the switch from uncontested.
            if (owner != this._lastOwner && owner != null) {//new owner
                HillManager.HillCaptured(owner);
            }
            this._lastOwner = owner;
            this._isOwned = isOwned;
            if (isContested && !this.Contested) {
                HillManager.HillContested();
            }
            this.Contested = isContested;
            HillManager.HillChangeColor(color);
        }

        this.Color = color;
        for (int i = 0; i < this._renderers.Length; i++) {
            // White means neutral and restores the cached tint; any other color is the player
            // color with its alpha halved.
            Color tcolor = color == Color.white ? this._colors[i] : color * new Color(1, 1, 1, 0.5F);
            this._renderers[i].material.SetColor("_TintColor", tcolor);
        }
    }

    private Collider _collider;

    protected void OnTriggerEnter(Collider other) {
        // Runs when a _visible_ player enters the trigger
        Player player = other.GetComponent<Player>();
        if (player != null && !this.players.Contains(player)) {
            this.players.Add(player);
            // Hooked once per entry, guarded by Contains, and unhooked on exit or in Remove.
            player.OnDeath += OnPlayerDeath;
            this.UpdateColor();
        }
    }

    private void OnPlayerDeath(Player player) {
        this.Remove(player);
        player.OnDeath -= OnPlayerDeath;
        // Dying inside the hill is reported to the player only while the hill is active.
        if (Active) {
            player.KilledWhilstScoring();
        }
    }

    protected void OnTriggerExit(Collider other) {
        // Runs when a _visible_ player leaves the trigger
        Player player = other.GetComponent<Player>();
        if (player != null && this.players.Contains(player)) {
            this.players.Remove(player);
            player.OnDeath -= OnPlayerDeath;
            this.UpdateColor();
        }
    }

    public void Remove(Player player) {
        this.players.Remove(player);
        player.OnDeath -= OnPlayerDeath;
        this.UpdateColor();
    }
}
