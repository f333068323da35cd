/*
 * Holds the one interaction currently offered to the player. SetInteraction stores the interaction
 * kind, a press callback, an owner context and a speed penalty, then raises OnInteractionChanged.
 * Interact runs the callback for this player. ClearInteraction resets only when given the same
 * context, so one source cannot clear another's offer. Hold-style progress is broadcast through
 * OnInteractionProgressChanged, and the player's death clears whatever is set.
 */
using System;
using UnityEngine;

public class PlayerInteractManager : MonoBehaviour
{
    public enum Interaction
    {
        None,
        GrabPickup,
        ArmBase,
        DisarmBase
    }

    public event Action<Interaction> OnInteractionChanged;
    public event Action<Interaction, float> OnInteractionProgressChanged;

    public float InteractSpeedPenalty { get; private set; }


    private Action<Player> _onPress;
    /// <summary>
    /// Identifies the owner of the current interaction; it is compared by reference in
    /// ClearInteraction.
    /// </summary>
    private object _context;
    private Player _player;

    public Interaction CurrentInteraction { get; private set; }

    protected void Awake()
    {
        _player = GetComponent<Player>();
        _player.OnDeath += ClearInteractionOverrride;
        // 1.0 is also the value ClearInteraction restores.
        InteractSpeedPenalty = 1.0f;
    }

    protected void OnDestroy()
    {
        if (_player != null)
        {
            _player.OnDeath -= ClearInteractionOverrride;
        }
    }

    /// <summary>
    /// Overwrites any existing interaction without notifying its previous owner.
    /// </summary>
    public void SetInteraction(Interaction interaction, Action<Player> onPress, object context, float interactSpeedPenalty = 1)
    {
        CurrentInteraction = interaction;
        _onPress = onPress;
        _context = context;
        InteractSpeedPenalty = interactSpeedPenalty;
        if (OnInteractionChanged != null)
        {
            OnInteractionChanged(CurrentInteraction);
        }
    }

    public void ClearInteraction(object context)
    {
        if (context == _context)
        {
            CurrentInteraction = Interaction.None;
            _onPress = null;
            _context = null;
            InteractSpeedPenalty = 1.0f;
            if (OnInteractionChanged != null)
            {
                OnInteractionChanged(CurrentInteraction);
            }
        }
    }

    public void ClearInteractionOverrride(Player p)
    {
        // Passing the stored context guarantees the match inside ClearInteraction, so the
        // interaction is cleared whoever set it.
        if (_context != null)
        {
            ClearInteraction(_context);
        }
    }

    public void Interact()
    {
        if (_onPress != null)
        {
            _onPress(_player);
        }
    }

    public void Release()
    {
        if (OnInteractionProgressChanged != null)
        {
            // Releasing reports progress 0 for the current interaction.
            OnInteractionProgressChanged(CurrentInteraction, 0.0f);
        }
    }

    public void SetProgress(float progress)
    {
        if (OnInteractionProgressChanged != null)
        {
            OnInteractionProgressChanged(CurrentInteraction, progress);
        }
    }

    public void PausedGame()
    {
        // Pausing cancels held progress only for arming or disarming a base.
        if (CurrentInteraction == Interaction.DisarmBase || CurrentInteraction == Interaction.ArmBase)
        {
            Release();
        }
    }

}
