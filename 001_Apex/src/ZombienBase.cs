using UnityEngine;

/// <summary>
/// A zombien; its Brain leads it at the party, and WaveManager counts its death.
/// </summary>
public class ZombienBase : Entity
{
    public Constants.Zombiens ZombienType;
}
