/*
 * Inherits all behaviour from OptionsList and adds nothing of its own.
 */
using UnityEngine;

public class SpectatorList : OptionsList
{
}
