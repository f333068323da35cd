/*
 * Declares XboxPLM, a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using Hedgehog.Utility;
using Hedgehog.Shared.Telemetry;

public class XboxPLM : MonoBehaviour
{
}
