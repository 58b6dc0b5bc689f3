// Stand-in for the game's GameObject extension.
using UnityEngine;

namespace pworld.Scripts.Extensions;

public static class GameObjectExtensions
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component, new() =>
        gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
}
