/*
 * Declares a subclass of ReconToArtillery that adds no members, so it runs that state's behaviour
 * unchanged under its own type.
 */
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using R2API;
using RoR2;
using BastionMod;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2.Skills;
using UnityEngine.Networking;
using System.Security.Cryptography;
using static R2API.RecalculateStatsAPI;
using RoR2.Projectile;
using EntityStates.Huntress;
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class ReconToDroneArtillery : ReconToArtillery
    {
        

    }
}
