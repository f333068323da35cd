/*
 * Changes a player's movement while a weapon charges. StartCharge installs a buff-layer move speed
 * multiplier and input limits, ChargeAmount updates the multiplier as the charge grows, and
 * EndCharge, also run on disable, removes them. The player is the transform two levels up, and it
 * is looked up again whenever the pooled object is re-enabled.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
[AddComponentMenu("Chromatica/Charge Movement")]
public class ChargeMovement : MonoBehaviour
{
    public bool forceForwardMovement;
    public float slowLookAmount = 30;
    public bool slowLook;
    public float speedMod = 1;
    public bool speedRegen;
    public bool modPerStage;
    public bool stickToGround;
    private Player _player;
    private Moveable _moveable;

    private PlayerProperties _properties = new PlayerProperties(PlayerProperties.Layer.Buff);

    #region UnityEvents

    public void Start()
    {
        _player = transform.parent.parent.GetComponent<Player>();
        _moveable = _player.GetComponent<Moveable>();
        GetComponent<Poolable>().OnEnabledDelayed += OnUnpool;
    }

    private void OnUnpool()
    {
        _player = transform.parent.parent.GetComponent<Player>();
        _moveable = _player.GetComponent<Moveable>();
    }

    #endregion

    #region Weapon Methods

    public void StartCharge()
    {
        if (_moveable == null) OnUnpool();
        if (_moveable == null)
        {
            Debug.LogError("Moveable is null on ChargeWeapon, didn't setup properly?");
            return;
        }
        _properties.player.moveSpeed.type = PlayerPropertyTypes.Multiply;
        // With per-stage scaling the multiplier starts at 1 and is raised later by ChargeAmount;
        // otherwise speedMod holds for the whole charge.
        _properties.player.moveSpeed.trueValue = modPerStage ? 1 : speedMod;
        _moveable.snapToGround = stickToGround;
        _player.ClearPropertiesLayer(PlayerProperties.Layer.Buff);
        _player.AddTemplate(_properties, false);
        _player.PlayerInput.forceForwardMovement = forceForwardMovement;
        _player.PlayerInput.slowLook = slowLook;
        _player.PlayerInput.slowLookAmount = slowLookAmount;
    }

    public void ChargeAmount(float amount)
    {
        if (modPerStage)
        {
            // Compounds per stage: speedMod 0.8 at amount 2 gives 0.64.
            _properties.player.moveSpeed.trueValue = Mathf.Pow(speedMod, amount);
            _player.RebuildPlayerProperties();
        }
        if (speedRegen)
        {
            // Blends from speedMod at amount 0 to 1 at amount 1, so speedMod 0.5 at amount 0.5
            // gives 0.75. When both flags are set, this value is the one kept because it is
            // written last.
            _properties.player.moveSpeed.trueValue = amount * (1 - speedMod) + speedMod;
            _player.RebuildPlayerProperties();
        }
    }

    protected void OnDisable()
    {
        EndCharge();
    }

    public void EndCharge()
    {
        if (_player == null) return;
        _player.RemoveTemplate(_properties);
        _player.PlayerInput.forceForwardMovement = false;
        _player.PlayerInput.slowLook = false;
        _moveable.snapToGround = false;
    }
    #endregion
}
