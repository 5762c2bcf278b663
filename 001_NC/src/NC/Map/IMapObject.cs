/*
 * Contract for any map object that reports its 2D position.
 */
using UnityEngine;

namespace NC.Map
{
    public interface IMapObject
    {
        Vector2 GetPosition();
    }
}
