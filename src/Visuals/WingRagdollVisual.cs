/*
 * Attaches a wing model to a ragdoll. Attach instantiates the definition's prefab under the
 * ragdoll, disables its colliders and plays the folded idle. It then adds a follower bound to the
 * chest and secondary motion driven by the chest's rigidbody. ResolveChest tries humanoid bones
 * first, then bone names, and falls back to the ragdoll root. EnsureNetworkDisplay adds at most
 * one RagdollWingNetworkDisplay.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Visuals
{
    internal static class WingRagdollVisual
    {
        internal static void EnsureNetworkDisplay(Ragdoll ragdoll)
        {
            if(ragdoll!=null&&ragdoll.GetComponent<RagdollWingNetworkDisplay>()==null)
                ragdoll.gameObject.AddComponent<RagdollWingNetworkDisplay>().Initialize(ragdoll);
        }

        internal static bool Attach(Ragdoll ragdoll,WingDefinition definition)
        {
            if(ragdoll==null||definition==null)return false;
            var source=WingAssetBundle.LoadPrefab(definition.VisualPrefab);
            // If the prefab fails to load, nothing is created and false is returned.
            if(source==null)return false;
            var wings=Object.Instantiate(source,ragdoll.transform);
            wings.name=definition.VisualPrefab+"_ragdoll";
            // Colliders are disabled on inactive children as well, so the wing model adds no
            // collision.
            foreach(var collider in wings.GetComponentsInChildren<Collider>(true))collider.enabled=false;
            var animator=wings.GetComponentInChildren<Animator>(true);
            if(animator!=null)animator.Play("Wing_Folded_Idle",0,0f);
            var chest=ResolveChest(ragdoll);
            wings.AddComponent<RagdollWingFollower>().Initialize(ragdoll.transform,chest);
            // body is null when no chest or parent rigidbody is found; it is passed on as is.
            var body=chest!=null?chest.GetComponentInParent<Rigidbody>():null;
            wings.AddComponent<WingSecondaryMotion>().Initialize(ragdoll.transform,body,animator);
            return true;
        }

        private static Transform ResolveChest(Ragdoll ragdoll)
        {
            foreach(var animator in ragdoll.GetComponentsInChildren<Animator>(true))
            {
                if(animator==null||!animator.isHuman)continue;
                // The lookup prefers UpperChest, then Chest, then Spine.
                var bone=animator.GetBoneTransform(HumanBodyBones.UpperChest)??
                    animator.GetBoneTransform(HumanBodyBones.Chest)??
                    animator.GetBoneTransform(HumanBodyBones.Spine);
                if(bone!=null)return bone;
            }

            // The outer loop walks the candidates in priority order, so an UpperChest anywhere
            // wins over a Chest found earlier in the hierarchy.
            string[] candidates={"UpperChest","Chest","Spine2","Spine1","Spine"};
            var transforms=ragdoll.GetComponentsInChildren<Transform>(true);
            foreach(var wanted in candidates)
            foreach(var bone in transforms)
            {
                string name=bone.name;
                int separator=name.LastIndexOf(':');
                // Drops any prefix up to the last colon, so "Rig:Spine1" compares as "Spine1",
                // ignoring case.
                if(separator>=0)name=name.Substring(separator+1);
                if(string.Equals(name,wanted,System.StringComparison.OrdinalIgnoreCase))return bone;
            }
            // The ragdoll root is the last resort, so a non-null ragdoll always yields a
            // transform.
            return ragdoll.transform;
        }
    }
}
