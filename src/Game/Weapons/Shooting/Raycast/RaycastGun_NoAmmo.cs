/*
 * A weapon variant with no clip: each shot spends the reserve directly, reload is never needed,
 * and it can fire whenever the reserve is above zero. The UI shows a single count.
 */
using UnityEngine;

namespace Game.Weapons.Shooting.Raycast
{
    public class RaycastGun_NoAmmo : RaycastGun
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            
            CurrentAmmo = MaxAmmo;
        }

        protected override void UseAmmo()
        {
            // For example, with 1 round left and _ammoPerShot at 3, the result would be -2, which
            // is clamped to 0.
            CurrentAmmo = Mathf.Clamp(CurrentAmmo - _ammoPerShot, 0, MaxAmmo);

            UpdateAmmoUi();
        }

        public override void UpdateAmmoUi()
        {
            if (IsClientStarted && _ammoInterface != null)
            {
                _ammoInterface.Set(CurrentAmmo);
            }
        }

        public override bool NeedReload()
        {
            return false;
        }

        public override bool CanAttack()
        {
            if (CurrentAmmo <= 0)
            {
                _canAttack = false;
            }
            else
            {
                _canAttack = true;
            }

            // Unlike the base class, this does not check CurrentClip.
            return !IsReloading && Time.time >= _nextFireTime && _canAttack && _canUseWeapon;
        }
    }
}
