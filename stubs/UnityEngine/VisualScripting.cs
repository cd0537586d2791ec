// Stand-in for the Unity engine: the visual scripting package's GetComponent on any object.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        // The object must be a GameObject or a Component.
        public static T GetComponent<T>(this Object uo) => uo is GameObject go ? go.GetComponent<T>() : ((Component)uo).GetComponent<T>();
    }
}
