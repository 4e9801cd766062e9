/*
 * Checks the engine's object model: cloning a GameObject tree with its component fields, transform
 * math through a rotated and scaled parent, and which PlayerPrefs survive an engine reset.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ObjectModelTests : EngineTest
{
    /// <summary>
    /// Holds one field of each kind a copy must handle. These are a transform inside the copied
    /// tree, an object outside it, a list, a private serialized float and an unserialized counter.
    /// </summary>
    private class Holder : MonoBehaviour
    {
        public Transform Muzzle;
        public GameObject Target;
        public List<int> Numbers;
        [SerializeField] private float _speed;
        private int _awakes;

        public float Speed { get { return _speed; } set { _speed = value; } }
        public int Awakes { get { return _awakes; } }

        private void Awake() { _awakes++; }
    }

    [Fact]
    public void InstantiateCopiesTheTreeAndPointsInnerReferencesAtTheCopies()
    {
        var gun = new GameObject("Gun");
        var holder = gun.AddComponent<Holder>();
        var muzzle = new GameObject("Muzzle");
        muzzle.transform.parent = gun.transform;
        muzzle.transform.localPosition = new Vector3(0f, 0f, 2f);
        var target = new GameObject("Target");
        holder.Muzzle = muzzle.transform;
        holder.Target = target;
        holder.Numbers = new List<int> { 1, 2 };
        holder.Speed = 3f;

        // Worked through, the muzzle's local (0,0,2) turned 90 degrees about Y becomes (2,0,0).
        // Adding the copy's position (5,0,0) gives the (7,0,0) checked below.
        var copy = (GameObject)Object.Instantiate(gun, new Vector3(5f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
        var copied = copy.GetComponent<Holder>();

        Assert.Equal("Gun(Clone)", copy.name);
        Assert.Same(copy.transform.Find("Muzzle"), copied.Muzzle);
        Assert.Same(target, copied.Target);
        // The list is copied as a new list with equal items, while Target, which lies outside the
        // tree, stays the same object.
        Assert.NotSame(holder.Numbers, copied.Numbers);
        Assert.Equal(holder.Numbers, copied.Numbers);
        Assert.Equal(3f, copied.Speed);
        // A value of 1 means the copy's Awake ran once, on a counter that was not carried over
        // from the original.
        Assert.Equal(1, copied.Awakes);
        Assert.True(copied.Muzzle.position == new Vector3(7f, 0f, 0f));
    }

    [Fact]
    public void TransformsWorkOutWorldValuesThroughTheirParents()
    {
        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(1f, 0f, 0f);
        parent.rotation = Quaternion.Euler(0f, 90f, 0f);
        parent.localScale = new Vector3(2f, 2f, 2f);
        var child = new GameObject("Child").transform;
        child.position = new Vector3(0f, 1f, 0f);
        child.parent = parent;

        // Parenting keeps the child's world position. Vector3 == compares within a small
        // tolerance, which absorbs float error from the rotation.
        Assert.True(child.position == new Vector3(0f, 1f, 0f));
        // Worked through, (0,0,1) scaled by 2 is (0,0,2), turned 90 degrees about Y is (2,0,0),
        // and moved by (1,0,0) is (3,0,0).
        Assert.True(parent.TransformPoint(new Vector3(0f, 0f, 1f)) == new Vector3(3f, 0f, 0f));
        Assert.True(parent.InverseTransformPoint(new Vector3(3f, 0f, 0f)) == new Vector3(0f, 0f, 1f));
        Assert.True(parent.forward == Vector3.right);
        Assert.True(Quaternion.LookRotation(Vector3.right) == parent.rotation);
        var angles = Quaternion.Euler(30f, 45f, 60f).eulerAngles;
        Assert.True(angles == new Vector3(30f, 45f, 60f), angles.ToString());
    }

    [Fact]
    public void PlayerPrefsSurviveARestartOnlyWhenSaved()
    {
        PlayerPrefs.SetString("account", "{}");
        PlayerPrefs.SetInt("game_installed", 1);
        PlayerPrefs.Save();
        PlayerPrefs.SetFloat("unsaved", 1f);
        // After the reset, only the keys written before Save are still there.
        EngineLoop.Reset();

        Assert.Equal("{}", PlayerPrefs.GetString("account"));
        Assert.Equal(1, PlayerPrefs.GetInt("game_installed"));
        Assert.False(PlayerPrefs.HasKey("unsaved"));
        Assert.Equal("", PlayerPrefs.GetString("missing"));
    }
}
