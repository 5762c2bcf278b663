// Stand-in for the skeletal sprite animation library that draws the passengers (MM.SkeletalSystem, MM.Animation): draws nothing. Not the library; its animation queue plays named clips one after another, each for its clip's length, over the stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MM.SkeletalSystem
{
    /// <summary>A bone of a skeleton: a transform of its hierarchy.</summary>
    public class Bone
    {
        public readonly Transform transform;

        public Bone(Transform transform) { this.transform = transform; }

        public string name { get { return transform.name; } }
        public Bone Parent { get { return transform.parent == null ? null : new Bone(transform.parent); } }
    }

    public class UnitySkeleton : MonoBehaviour
    {
        public bool CastShadows { get; set; }

        public void GetSkeletonSprites(List<UnitySkeletonSprite> sprites)
        {
            sprites.AddRange(GetComponentsInChildren<UnitySkeletonSprite>(true));
        }

        /// <summary>The bone of that name in the skeleton, or null.</summary>
        public Bone FindBone(string bone_name)
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t.name == bone_name) return new Bone(t);
            return null;
        }

        public void Hide() { SetVisible(false); }
        public void Show() { SetVisible(true); }

        private void SetVisible(bool visible)
        {
            foreach (UnitySkeletonSprite sprite in GetComponentsInChildren<UnitySkeletonSprite>(true))
                sprite.enabled = visible;
        }
    }

    /// <summary>A sprite of a skeleton, on the transform of its bone.</summary>
    public class UnitySkeletonSprite : MonoBehaviour
    {
        public Material sharedMaterial;
        public MaterialPropertyBlock Block { get; } = new MaterialPropertyBlock();
        public Bone Bone { get { return new Bone(transform); } }
    }
}

namespace MM.Animation
{
    /// <summary>
    /// Plays the clips of the Animator on the same object by name, one after another, each for its
    /// length (at least one frame).
    /// </summary>
    public class AnimationLogic : MonoBehaviour
    {
        private readonly Queue<AnimationClip> _queue = new Queue<AnimationClip>();
        private AnimationClip _playing;
        private float _time_left;

        public bool FindAndPlayAnimation(string animation_name)
        {
            Animator animator = GetComponent<Animator>();
            AnimationClip clip = null;
            if (animator != null && animator.runtimeAnimatorController != null)
                clip = Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == animation_name);
            if (clip == null)
            {
                Debug.LogWarning("AnimationLogic: no animation " + animation_name + " on " + name);
                return false;
            }
            _queue.Enqueue(clip);
            return true;
        }

        /// <summary>Animations queued or playing; 0 when idle.</summary>
        public int EnqueuedCount()
        {
            return _queue.Count + (_playing != null ? 1 : 0);
        }

        private void Update()
        {
            if (_playing != null)
            {
                _time_left -= Time.deltaTime;
                if (_time_left > 0f) return;
                _playing = null;
            }
            if (_queue.Count > 0)
            {
                _playing = _queue.Dequeue();
                _time_left = _playing.length;
            }
        }
    }
}
