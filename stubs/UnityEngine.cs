// A plain stand-in for the Unity engine, its physics, keyboard and renderer: what the scripts call,
// and what a host needs to build and run a scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);

    /// <summary>
    /// Any index other than 0 or 1 gives z here, unlike Unity, which throws for indexes outside 0
    /// to 2.
    /// </summary>
    public float this[int index] => index == 0 ? x : index == 1 ? y : z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Quaternion turned = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
        return new Vector3(turned.x, turned.y, turned.z);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    // All zeros, as the agents reset with, becomes the identity.
    public static Quaternion Normalize(Quaternion q)
    {
        float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return length < 1e-6f ? identity : new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
    }

    // Turns about z, then x, then y, as Unity does.
    public static Quaternion Euler(float x, float y, float z) => Turn(y, 0f, 1f, 0f) * Turn(x, 1f, 0f, 0f) * Turn(z, 0f, 0f, 1f);

    private static Quaternion Turn(float degrees, float axisX, float axisY, float axisZ)
    {
        float half = degrees * MathF.PI / 360f;
        float s = MathF.Sin(half);
        return new Quaternion(axisX * s, axisY * s, axisZ * s, MathF.Cos(half));
    }

    public Vector3 eulerAngles => new Vector3(
        Degrees(MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f))),
        Degrees(MathF.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y))),
        Degrees(MathF.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z))));

    private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Random
{
    private static readonly System.Random generator = new System.Random();

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + generator.NextSingle() * (maxInclusive - minInclusive);
}

// Unity's fixed step.
public static class Time
{
    /// <summary>
    /// Fixed at 0.02 here, unlike Unity, where deltaTime is the last frame's duration.
    /// </summary>
    public static float deltaTime => 0.02f;
    public static float fixedDeltaTime => 0.02f;
}

// Rotations here are about the object's own axes.
public enum Space
{
    Self
}

public class SerializeField : Attribute
{
}

public class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;

    public static Color red => new Color(1f, 0f, 0f, 1f);
    public static Color cyan => new Color(0f, 1f, 1f, 1f);
    public static Color green => new Color(0f, 1f, 0f, 1f);

    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

/// <summary>
/// Destroy only takes colliders out of Physics.colliders here. Unlike in Unity, the object and its
/// components keep working afterwards.
/// </summary>
public class Object
{
    // Takes the object's colliders out of the world.
    public static void Destroy(Object obj) => Physics.colliders.RemoveAll(collider => collider == obj || collider.gameObject == obj);
}

public class GameObject : Object
{
    /// <summary>
    /// Any tag string is accepted here, unlike Unity, which throws when a tag not defined in the
    /// project is set.
    /// </summary>
    public string tag = "Untagged";
    public int layer;
    public readonly Transform transform;
    private readonly List<Component> components = new List<Component>();

    public GameObject()
    {
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        if (component is Collider collider)
        {
            Physics.colliders.Add(collider);
        }
        return component;
    }

    public T GetComponent<T>() where T : Component => (T)components.Find(component => component is T);

    // Calls the named method, private too, on each component, as the engine calls Start, Update and the like.
    public void SendMessage(string methodName, object value = null)
    {
        foreach (Component component in components)
        {
            // When no component has the method, nothing happens here, while Unity's SendMessage by
            // default logs an error.
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
}

// No parents here: the local position and rotation are the world's.
public class Transform : Component
{
    private Quaternion rotation = Quaternion.identity;

    public Vector3 localPosition { get; set; }
    public Vector3 position { get => localPosition; set => localPosition = value; }
    public Quaternion localRotation { get => rotation; set => rotation = Quaternion.Normalize(value); }
    public Vector3 forward => rotation * Vector3.forward;

    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
    {
        localRotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public Vector3 angularVelocity;
    public Vector3 position => transform.position;

    // Moves at once, then sends OnTriggerEnter for each other collider that the body's box now overlaps.
    public void MovePosition(Vector3 position)
    {
        // Unity moves the body in the next physics step and sends OnTriggerEnter once on entry, to
        // both objects. Here the move is immediate, and every call resends it to the moving object
        // for each box it overlaps.
        transform.position = position;
        Collider body = GetComponent<Collider>();
        foreach (Collider other in Physics.colliders.FindAll(collider => collider.gameObject != gameObject && body.Overlaps(collider)))
        {
            gameObject.SendMessage("OnTriggerEnter", other);
        }
    }
}

// An axis-aligned box of size round its transform's position.
public class Collider : Component
{
    public Vector3 size = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// Rotation is ignored: the box stays aligned with the world axes however the transform turns.
    /// </summary>
    internal bool Overlaps(Collider other) =>
        Enumerable.Range(0, 3).All(i => MathF.Abs(transform.position[i] - other.transform.position[i]) < (size[i] + other.size[i]) / 2f);
}

public struct Ray(Vector3 origin, Vector3 direction)
{
    public Vector3 origin = origin, direction = direction;
}

public struct RaycastHit
{
    public float distance;
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public static class Physics
{
    internal static readonly List<Collider> colliders = new List<Collider>();

    // The nearest box on the mask that the ray enters within maxDistance; one that it starts inside is not hit.
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = new RaycastHit { distance = float.PositiveInfinity };
        foreach (Collider collider in colliders.Where(collider => (layerMask & 1 << collider.gameObject.layer) != 0))
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float low = (collider.transform.position[i] - collider.size[i] / 2f - ray.origin[i]) / ray.direction[i];
                float high = (collider.transform.position[i] + collider.size[i] / 2f - ray.origin[i]) / ray.direction[i];
                near = MathF.Max(near, MathF.Min(low, high));
                far = MathF.Min(far, MathF.Max(low, high));
            }
            if (near > 0f && near <= far && near < hitInfo.distance)
            {
                hitInfo.distance = near;
            }
        }
        return hitInfo.distance <= maxDistance;
    }
}

// The keyboard's stand-in: the host sets each axis by name.
public static class Input
{
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

    /// <summary>
    /// An axis never set gives 0 here, unlike Unity, which throws for an axis not set up in the
    /// input manager.
    /// </summary>
    public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
}

// The renderer's stand-in: each drawing is one line on standard output.
public static class Gizmos
{
    public static Color color;

    public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"line {color} {from} {to}");
    public static void DrawSphere(Vector3 center, float radius) => Console.WriteLine($"sphere {color} {center} {radius}");
}
