/*
 * Holds one shared constant: a module width of 32.
 */
using UnityEngine;

public static class ModuleFunctions
{
    public const float moduleWidth = 32f;
}
