/*
 * Supplies the world-space position a PointerMovement should aim at.
 */
using UnityEngine;
public interface IPointerOwner
{
    Vector3 GetTargetPosition(PointerMovement caller);
}
