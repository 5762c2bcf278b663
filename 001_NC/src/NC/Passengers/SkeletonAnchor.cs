using MM.SkeletalSystem;
using UnityEngine;

namespace ELLEDEX.SkeletalSystem
{
    /// <summary>
    /// Keeps this transform on a bone of a skeleton, such as a passenger's "camtrack" bone for the
    /// camera. Without a bone (none set, or no bone of that name) it stays where it is.
    /// </summary>
    public class SkeletonAnchor : MonoBehaviour
    {
        private Transform _bone;

        public void SetBone(UnitySkeleton skeleton, string bone_name)
        {
            Bone bone = skeleton != null ? skeleton.FindBone(bone_name) : null;
            _bone = bone != null ? bone.transform : null;
            LateUpdate();
        }

        private void LateUpdate()
        {
            if (_bone != null)
            {
                transform.position = _bone.position;
            }
        }
    }
}
