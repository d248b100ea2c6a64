/*
 * Adds named anchor transforms to a Bastion model so items can attach to fixed points on its
 * skeleton. Each entry in the points table parents a new "IDRS_" object to a bone found by a
 * depth-first name search. The new object is then listed in the model's ChildLocator under the
 * anchor name. Chest and Back both sit on the Torso bone.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Adds anchor transforms ("IDRS_<Anchor>") under the named child bones of a
    /// Bastion model and registers them in its ChildLocator.
    /// </summary>
    public static class BastionAttachmentPoints
    {
        // anchor name -> the model-skeleton bone to parent it under, resolved
        // by name recursively.
        private static readonly (string anchor, string bone)[] points =
        {
            ("Head", "Head"),
            ("Chest", "Torso"),
            ("Back", "Torso"),
            ("ShoulderL", "Shoulder.L"),
            ("ShoulderR", "Shoulder.R"),
            ("Pelvis", "Waist"),
            ("GunArm", "GunArm"),
            ("HandArm", "HandArm"),
            ("Turret", "Turret"),
            ("FootL", "Ankle.L"),
            ("FootR", "Ankle.R"),
        };

        public static void AddTo(CharacterModel model)
        {
            if (!model) return;
            var childLocator = model.GetComponent<ChildLocator>();
            if (!childLocator) { Log.Warning("AttachmentPoints: model has no ChildLocator"); return; }

            // Existing locator pairs are copied first, with a null array treated as empty, so new
            // anchors are appended after them.
            var pairs = new List<ChildLocator.NameTransformPair>(childLocator.transformPairs ?? System.Array.Empty<ChildLocator.NameTransformPair>());
            foreach (var (anchor, bone) in points)
            {
                // Anchors whose name is already registered are skipped, so calling this twice on
                // the same model adds no duplicates.
                if (pairs.Exists(p => p.name == anchor)) continue;
                var parent = FindDeep(model.transform, bone);
                // A missing bone only logs a warning. That anchor is left out, and the others are
                // still added.
                if (!parent) { Log.Warning($"AttachmentPoints: bone '{bone}' not found for anchor '{anchor}'"); continue; }
                var go = new GameObject("IDRS_" + anchor);
                // Passing false keeps local values, which are then reset so the anchor sits
                // exactly on the bone's origin with the bone's orientation and scale.
                go.transform.SetParent(parent, false);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                pairs.Add(new ChildLocator.NameTransformPair { name = anchor, transform = go.transform });
            }
            // The whole array is written back, since the list is only a copy.
            childLocator.transformPairs = pairs.ToArray();
        }

        /// <summary>
        /// Searches depth-first in pre-order, starting with root itself, and returns the first
        /// transform whose name matches exactly, or null if none does.
        /// </summary>
        private static Transform FindDeep(Transform root, string childName)
        {
            if (root.name == childName) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                var t = FindDeep(root.GetChild(i), childName);
                if (t) return t;
            }
            return null;
        }
    }
}
