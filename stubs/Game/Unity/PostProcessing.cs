// Stand-in for UnityEngine.Rendering.PostProcessing: volumes, profiles and effect settings that only keep values (plain re-implementation for running without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float priority;
        public float weight = 1f;
        public PostProcessProfile sharedProfile;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>
        /// Adding a second effect of a type the profile already holds just appends another entry in
        /// this stub, whereas AddSettings in Unity's post-processing package throws when the
        /// profile already contains that effect type.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T s = CreateInstance<T>();
            settings.Add(s);
            return s;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true, overrideState = true };
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter saturation = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter hueShift = new FloatParameter();
        public FloatParameter postExposure = new FloatParameter();
    }
}
