/*
 * Network message that adds or removes the red-lights buff on one body. The sender fills in the
 * body's net id and a flag, R2API serialises the two fields in order, and the message only takes
 * effect where a server is active.
 */
using BastionMod.Survivors.Bastion;
using BastionMod.Survivors.Bastion.SkillStates;
using EntityStates;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    public class RedLightsMessage : R2API.Networking.Interfaces.INetMessage
    {
        private UnityEngine.Networking.NetworkInstanceId bodyNetId;
        private bool red;

        /// <summary>
        /// Lets the networking layer create an empty instance before Deserialize fills in its
        /// fields.
        /// </summary>
        public RedLightsMessage()
        {
        }

        public RedLightsMessage(UnityEngine.Networking.NetworkInstanceId bodyNetId, bool red)
        {
            this.bodyNetId = bodyNetId;
            this.red = red;
        }

        public void Serialize(UnityEngine.Networking.NetworkWriter writer)
        {
            writer.Write(bodyNetId);
            writer.Write(red);
        }

        public void Deserialize(UnityEngine.Networking.NetworkReader reader)
        {
            // Reads the fields in the same order that Serialize writes them.
            bodyNetId = reader.ReadNetworkId();
            red = reader.ReadBoolean();
        }

        public void OnReceived()
        {
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                return;
            }

            var hostObject = UnityEngine.Networking.NetworkServer.FindLocalObject(bodyNetId);
            var body = hostObject ? hostObject.GetComponent<CharacterBody>() : null;
            if (!body || BastionBuffs.redLightsDef == null)
            {
                return;
            }

            // Checking HasBuff first means a repeated true message adds no extra stack, and a
            // false message removes one stack only if one is present.
            bool has = body.HasBuff(BastionBuffs.redLightsDef);
            if (red && !has)
            {
                body.AddBuff(BastionBuffs.redLightsDef);
                return;
            }
            if (!red && has)
            {
                body.RemoveBuff(BastionBuffs.redLightsDef);
            }
        }
    }
}
