/// <summary>
/// A hero's animator, which also follows the kind of weapon the hero holds.
/// </summary>
public class HeroAnimator : EntityAnimator
{
    public void SetWeapon(SubStateKey key)
    {
        if (!_animator)
        {
            return;
        }

        _animator.SetBool(Constants.AnimatorParams.Bool_Melee1, key == SubStateKey.Melee1);
        _animator.SetBool(Constants.AnimatorParams.Bool_Melee2, key == SubStateKey.Melee2);
        _animator.SetBool(Constants.AnimatorParams.Bool_Pistol, key == SubStateKey.Pistol);
        _animator.SetBool(Constants.AnimatorParams.Bool_Rifle, key == SubStateKey.Rifle);
    }
}
