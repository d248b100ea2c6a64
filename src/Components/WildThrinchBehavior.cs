using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Idle behaviour for a wild perched bird: it glances slowly side to side while resting and,
    /// once told to, flies off and is removed.
    /// </summary>
    public class WildThrinchBehavior : MonoBehaviour
    {
        /// <summary>How long the flight lasts before the bird is removed.</summary>
        const float FlyAwayDuration = 3f;

        Vector3 basePosition;
        Quaternion baseRotation;
        float bobClock;
        bool flyingAway;
        float flyClock;
        Vector3 flyDirection;

        void Start()
        {
            // The rest pose is captured once; the idle sway is applied relative to it.
            basePosition = transform.position;
            baseRotation = transform.rotation;
            Animator animator = GetComponentInChildren<Animator>();
            if (animator)
            {
                // The perch controller falls back to the flying one when it is missing.
                RuntimeAnimatorController rest = BastionAssets.ganymedePerchController != null
                    ? BastionAssets.ganymedePerchController
                    : BastionAssets.ganymedeController;
                if (rest != null) animator.runtimeAnimatorController = rest;
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                animator.applyRootMotion = false;
                animator.Rebind();
                animator.Update(0f);
            }
        }

        /// <summary>Switches the animator to the flying controller.</summary>
        public void OnBefriended()
        {
            Animator animator = GetComponentInChildren<Animator>();
            if (animator && BastionAssets.ganymedeController != null)
                animator.runtimeAnimatorController = BastionAssets.ganymedeController;
        }

        void Update()
        {
            if (flyingAway)
            {
                flyClock += Time.deltaTime;
                // Speed rises from 8 to 26 over the 3 s flight, about 51 units in all.
                transform.position += flyDirection * (8f + flyClock * 6f) * Time.deltaTime;
                if (flyClock >= FlyAwayDuration)
                {
                    // Networked objects are destroyed through the server.
                    if (NetworkServer.active) NetworkServer.Destroy(gameObject);
                    else Destroy(gameObject);
                }
                return;
            }

            // Idle: a slow glance side to side, pure rotation.
            bobClock += Time.deltaTime;
            // The sway is ±35° of yaw, with one full cycle about every 14 s.
            transform.rotation = baseRotation * Quaternion.Euler(
                0f, Mathf.Sin(bobClock * 0.45f) * 35f, 0f);
        }

        /// <summary>Starts the one-shot flight away.</summary>
        public void FlyAway()
        {
            // Repeat calls are ignored once the flight has started.
            if (flyingAway) return;
            flyingAway = true;
            flyClock = 0f;
            // Up and out: a touch above due-forward.
            flyDirection = (Vector3.up * 0.8f + transform.forward).normalized;
            OnBefriended();
        }
    }
}
