/*
 * Declares an empty subclass of MonoBehaviourGUI that adds no members.
 */
using UnityEngine;
using Prime31;

public class IAPComboUI : MonoBehaviourGUI {}
