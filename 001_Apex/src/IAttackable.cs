/*
 * Contract for targets that take damage from weapons, projectiles or traps, report whether alive,
 * and can be marked targeted.
 */
using UnityEngine;

public interface IAttackable
{
	Transform transform { get; }
	Vector3 Center { get; }

	void TakeDamage( Weapon weapon );
	void TakeDamage( Projectile projectile, float damage );
	void TakeDamage( Trap trap, float damage );

	bool IsAlive();
	void SetTargeted( bool targeted );
}
