/*
 * A practice target that turns each frame to face the first HeroBase found at Start and subtracts
 * damage from weapon, projectile or trap hits, destroying its GameObject once Health reaches zero
 * or below.
 */
using UnityEngine;

public class Dummy : MonoBehaviour, IAttackable
{
    public Vector3 Center
    {
        get {
            return GetComponentInChildren<Renderer>().bounds.center;
        }
    }

    private Transform _transform;

    private Transform _hero;

    public float Health = 10;

    public void Awake() {
        _transform = transform;
    }
    
    public void Start() {
        var heroBase = FindObjectOfType<HeroBase>();
        
        if (heroBase != null) {
            _hero = heroBase.transform;	
        }
    }
    
    public void Update() {
        if (_hero != null) {
            _transform.LookAt(_hero.position);
            // Scaling by (0,1,0) zeroes pitch and roll and keeps only yaw, so angles (350, 90, 5)
            // become (0, 90, 0) and the dummy never tilts toward a higher or lower hero.
            _transform.localEulerAngles = Vector3.Scale(_transform.localEulerAngles, new Vector3(0f, 1f, 0f));	
        }
    }

    public void TakeDamage(Weapon weapon) {
        var isCriticalHit = false;
        // The critical-hit flag is discarded, and only the damage amount is applied.
        TakeDamage(weapon.GetDamage(out isCriticalHit));
    }
    
    public void TakeDamage(Projectile projectile, float amount) {
        TakeDamage(amount);
    }
    
    public void TakeDamage(Trap trap, float amount) {
        TakeDamage(amount);
    }
    
    Transform IAttackable.transform {
        get { return transform; }
    }
    
    public bool IsAlive() {
        return Health > 0;
    }

    public void SetTargeted(bool targeted) {
        // does absolutely nothing
    }
    
    private void TakeDamage(float amount) {
        Health -= amount;
        
        if (Health <= 0) {
            Destroy(gameObject);
        }
    }
}
