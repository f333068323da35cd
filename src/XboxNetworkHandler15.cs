/*
 * Declares XboxNetworkHandler15, a plain class with no fields or methods.
 */
using Hedgehog.UI;
using UnityEngine;

public class XboxNetworkHandler15
{
}
