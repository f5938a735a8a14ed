// Stand-in for spine-unity (namespace Spine.Unity): skeleton components whose animation state
// exists once they have skeleton data.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        /// <summary>Names of the skeleton's animations; each lasts Duration seconds.</summary>
        public string[] animationNames = new string[0];
        public float duration = AnimationState.BlankDuration;

        public AnimationStateData GetAnimationStateData()
        {
            var data = new SkeletonData();
            // Every animation gets the same duration here, whereas real skeleton data gives each
            // animation its own length.
            data.Animations.Items = System.Array.ConvertAll(animationNames, n => new Animation(n, duration));
            return new AnimationStateData(data);
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string AnimationName;
        public bool loop;
        private AnimationState _state;

        public AnimationState state
        {
            get
            {
                if (_state == null && skeletonDataAsset != null) _state = new AnimationState(skeletonDataAsset.GetAnimationStateData(), this);
                return _state;
            }
        }

        public AnimationState AnimationState { get { return state; } }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        private AnimationState _state;

        public AnimationState AnimationState
        {
            get
            {
                if (_state == null && skeletonDataAsset != null) _state = new AnimationState(skeletonDataAsset.GetAnimationStateData(), this);
                return _state;
            }
        }
    }
}
