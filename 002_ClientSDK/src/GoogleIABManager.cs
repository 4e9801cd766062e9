/*
 * Declares an empty subclass of AbstractManager that adds no members.
 */
using UnityEngine;
using Prime31;


public class GoogleIABManager : AbstractManager
{
}
