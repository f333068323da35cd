/*
 * Declares XboxSessionController, a plain class with no fields or methods.
 */
using UnityEngine;
using Hedgehog.Shared;
using Hedgehog.UI;

public class XboxSessionController
{
}
