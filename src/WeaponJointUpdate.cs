/*
 * Each physics step, adds this object's previous step movement minus its current one to every
 * listed child Rigidbody's velocity.
 */
using UnityEngine;

public class WeaponJointUpdate : MonoBehaviour {
    public Rigidbody[] childsMoves;
    private Rigidbody _myMove;
    private Vector3 _lastPosition;
    private Vector3 _lastMove;
    
    void Awake() {
        _myMove = GetComponent<Rigidbody>();
        _lastPosition = transform.position;
    }
    
    void FixedUpdate() {
        var move = transform.position - _lastPosition;
        _lastPosition = transform.position;
        foreach (var child in childsMoves) {
            child.velocity += _lastMove - move;
        }
        _lastMove = move;
    }
}
