/*
 * Shows a tinted particle effect on other players whose score is above the viewer's; the tint
 * fades with the score gap and with time since they last fired. Each instance collects the other
 * players' instances in Start. Before its camera renders, it pushes the viewer's colour and score
 * into each of them, then blanks its own particle tint.
 */
using UnityEngine;

public class RubberBanding : MonoBehaviour {

    public  ParticleSystem    sys;
    private Player            _player;

    private System.Collections.Generic.List<RubberBanding> _others;

    private float _lastShot;

    protected void Awake() {
        _player = transform.parent.GetComponent<Player>();

        // A mode value of 0 switches the whole effect off.
        if (GameSystem.gameMode.info.rubberBanding == 0) {
            enabled = false;
            sys.gameObject.SetActive(false);
            return;
        }
    }

    protected void Start() {
        _others = new System.Collections.Generic.List<RubberBanding>();

        // Records the time whenever the weapon stops being ready, taken as the moment of a shot.
        _player.Weapon.OnShotReady += (ready) => { if (ready == false) _lastShot = Time.time; };

        foreach (var pl in GameSystem.Instance.players) {
            if (pl == null) continue;
            if (pl != _player)
                _others.Add(pl.GetComponentInChildren<RubberBanding>());
        }
    }

    protected void OnPreRender() {
        foreach (var rub in _others)
            rub.AboutToDraw(_player);

        sys.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0, 0, 0, 0));
    }

    private void AboutToDraw(Player player) {
        Color col = player.col;
        // The score gap is normalised by the mode's score target: with a target of 10, an owner at
        // 8 and a viewer at 5, this gives 0.3.
        float amount = Mathf.Clamp01((_player.score - player.score) / (float)GameSystem.gameMode.info.score.score);
        // The alpha fades over 3 seconds after a shot: 1.5 s after firing the factor is sqrt(0.5),
        // about 0.71.
        amount *= Mathf.Sqrt(Mathf.Clamp01(1-((Time.time - _lastShot)/3.0f)));
        col.a = amount;
        sys.GetComponent<Renderer>().material.SetColor("_TintColor", col);

        sys.enableEmission = (player.score < _player.score);
    }
}
