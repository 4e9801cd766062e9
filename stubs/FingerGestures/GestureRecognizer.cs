// Stands in for the FingerGestures recognizers a scene holds: the object this component is on is their
// message target, and gets the gesture messages that FingerGestures' delivery sends.
using UnityEngine;

public class GestureRecognizer : MonoBehaviour
{
}
