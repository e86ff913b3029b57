using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using General;

namespace Game.Weapons.Shooting.Raycast
{
    //Эта механика имеет патроны
    //Эта механика имеет аудио
    //Эта механика имеет ParticleSystem
    //Эта механика имеет кулдаун
    public class RaycastGun_Fire : RaycastGun_NoAmmo
    {

        protected override void OnSpawnMuzzleParticle()
        {
            Server_PlayMuzzleParticle();
        }

        //Если сервер не хоста, то нужно запустить партиклы на сервере
        //Это нужно для того, чтобы другие игроки тоже увидели партиклы
        [ServerRpc]
        private void Server_PlayMuzzleParticle()
        {
            Observers_PlayMuzzleParticle();
        }

        //Запуск партиклов на всех клиентах
        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_PlayMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                if (!_muzzleParticle.isPlaying)
                {
                    _muzzleParticle.Play();
                }
            }
        }

        protected override void PlayAudio()
        {
            if (_fireAudio != null && !_fireAudio.isPlaying)
            {
                _fireAudio.PlayOneShot(_fireClip, _fireVolume);
            }
        }

        public override void EndAttack()
        {
            Server_StopMuzzleParticle();
        }

        [ServerRpc]
        private void Server_StopMuzzleParticle()
        {
            Observers_StopMuzzleParticle();
        }

        //Остановка партиклов на всех клиентах
        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_StopMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                _muzzleParticle.Stop();
                _fireAudio.Stop();
            }
        }

        public override void PrepareReload()
        {

        }

        public override bool CanAttack()
        {
            //Если патроны закончились, то нужно остановить стрельбу
            if (CurrentAmmo <= 0)
            {
                _canAttack = false;
                Server_StopMuzzleParticle();
            }
            else
            {
                _canAttack = true;
            }

            return !IsReloading
            && Time.time >= _nextFireTime
            && _canAttack
            && _canUseWeapon;
        }
    }
}
