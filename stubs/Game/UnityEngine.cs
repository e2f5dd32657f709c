// Stand-in for Unity's engine (UnityEngine), which can't be had here: only the members the mod and
// the example host call. Nothing is drawn; the example prints the world instead.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Only the named colours the menu uses; nothing is drawn.</summary>
    public enum Color { cyan, green, red, white, yellow, magenta }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Transform parent { get; private set; }
        public List<Transform> children { get; } = new();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public sealed class GameObject
    {
        private readonly List<Component> _components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public string name { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => _components.Find(c => c is T) as T;
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public static class Time
    {
        /// <summary>Seconds since the game started; the host advances it every frame.</summary>
        public static float time { get; set; }
    }
}

namespace Il2CppSLZ.Marrow.Warehouse
{
    public record Barcode(string ID);

    public class AvatarCrate
    {
        public Barcode Barcode { get; set; }
    }
}

namespace Il2CppSLZ.Marrow
{
    using Il2CppSLZ.Marrow.Warehouse;
    using UnityEngine;

    /// <summary>Stand-in for the game's player and NPC rig: where it stands and the avatar it wears.</summary>
    public class RigManager : Component
    {
        public AvatarCrate AvatarCrate { get; set; }

        public void Teleport(Vector3 position, bool zeroVelocity) => transform.position = position;

        public void SwapAvatarCrate(Barcode barcode, bool commit = false) => AvatarCrate = new AvatarCrate { Barcode = barcode };
    }
}
