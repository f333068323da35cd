/*
 * Declares an empty class that holds no members or behaviour.
 */
using UnityEngine;

public class MiscUtils
{
}
