/*
 * A minigun that must spin up before firing: each PerfomeAttack call turns the barrel another
 * _rotationAngle, blocks jumping and lowers speed through the IStateHandler given to Init, and
 * only after _timeToSpin seconds passes calls on to the base attack. _isSpining, _isSpiningEnd and
 * _waitCoroutine track the spin-up; EndAttack and OnDisable reset them, restore jumping and 100%
 * speed, and stop the tween and timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Enemy;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.Weapons.Shooting.Raycast
{
    ///Эта механика является механикой миниган - это стреляющая механика c задержной времени для пуска
    public class RaycastGun_Minigun : RaycastGun_NoAmmo
    {
        /// <summary>
        /// Seconds of spinning before calls reach the base attack.
        /// </summary>
        [SerializeField] private float _timeToSpin;

        [Header("Barrel Rotation Settings")] [SerializeField]
        private float _rotationDuration = 0.1f; // Длительность поворота

        [SerializeField] private float _rotationAngle = 30f; // На сколько уйдет

        [SerializeField] private Transform _barrel;
        /// <summary>
        /// Grows by _rotationAngle on each attack call and returns to 0 when the attack ends.
        /// </summary>
        private float _currentRotation = 0f;

        /// <summary>
        /// Percentage passed to SetVelocity while attacking; 100 is restored afterwards.
        /// </summary>
        [SerializeField] private int _loseVelocityOnSpinInPersent;

        private bool _isSpining;
        private bool _isSpiningEnd;

        private Tween _barrelRotationTween;
        private Coroutine _waitCoroutine;
        private IStateHandler _stateHandler;

        public void Init(IStateHandler stateHandler)
        {
            _stateHandler = stateHandler;
        }

        /// <summary>
        /// Runs the action once after the delay.
        /// </summary>
        private IEnumerator Wait(float time, Action action)
        {
            yield return new WaitForSeconds(time);
            action?.Invoke();
        }

        /// <summary>
        /// Returns early on the server and on non-owners, so only the owning client resets here.
        /// </summary>
        private void OnDisable()
        {
            if (IsServerInitialized || !IsOwner)
            {
                return;
            }

            _barrelRotationTween?.Kill();

            if (_waitCoroutine != null)
            {
                StopCoroutine(_waitCoroutine);
                _waitCoroutine = null;
            }

            _stateHandler?.SetCanJump(true);
            _stateHandler?.SetVelocity(100);
            _isSpiningEnd = false;
            _isSpining = false;
            _currentRotation = 0f;
        }

        public override void EndAttack()
        {
            _stateHandler?.SetCanJump(true);
            _stateHandler?.SetVelocity(100);
            _isSpiningEnd = false;
            _isSpining = false;
            _barrelRotationTween?.Kill();

            if (_waitCoroutine != null)
            {
                StopCoroutine(_waitCoroutine);
                _waitCoroutine = null;
            }

            _currentRotation = 0f;
            OnAttackEnd();
        }

        public override void PerfomeAttack()
        {

            AnimateBarrels();

            _stateHandler?.SetCanJump(false);
            _stateHandler?.SetVelocity(_loseVelocityOnSpinInPersent);

            // Drops a leftover timer when neither spin flag is set, so a fresh one can start
            // below.
            if (!_isSpiningEnd && !_isSpining && _waitCoroutine != null)
            {
                StopCoroutine(_waitCoroutine);
                _waitCoroutine = null;
            }

            // Example: with _timeToSpin at 1 s, calls in the first second only turn the barrel;
            // once the timer sets _isSpiningEnd, every call fires through the base.
            if (_isSpiningEnd)
            {
                base.PerfomeAttack();
            }
            else
            {
                if (!_isSpining)
                {
                    if (_waitCoroutine == null)
                    {
                        _isSpining = true;
                        _waitCoroutine = StartCoroutine(Wait(_timeToSpin, () =>
                        {
                            _isSpiningEnd = true;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// The target is the accumulated angle (30, 60, 90 by default), so killing an unfinished
        /// tween still advances a full step per call; FastBeyond360 lets the angle pass 360 without
        /// wrapping.
        /// </summary>
        private void AnimateBarrels()
        {
            _barrelRotationTween?.Kill();


            _currentRotation += _rotationAngle;

            _barrelRotationTween = _barrel.DOLocalRotate(
                new Vector3(_currentRotation, 0f, 0f),
                _rotationDuration,
                RotateMode.FastBeyond360
            ).SetEase(Ease.OutQuad);
        }
    }
}
