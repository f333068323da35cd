/*
 * An empty component with no members or behaviour.
 */
using UnityEngine;

public class PS4NetworkHandler : MonoBehaviour
{
}
