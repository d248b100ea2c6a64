/*
 * Declares an empty MonoBehaviour component that adds no behaviour of its own.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
	internal class BastionBombardShellComponent : MonoBehaviour
	{
	}
}
