/*
 * Declares XboxNetworkHandler, a MonoBehaviour component with no fields or methods.
 */
using Hedgehog.UI;
using UnityEngine;

public class XboxNetworkHandler : MonoBehaviour
{
}
