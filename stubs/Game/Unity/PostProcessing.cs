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
        public float blendDistance;
        public PostProcessProfile sharedProfile;

        public PostProcessProfile profile
        {
            get => sharedProfile;
            set => sharedProfile = value;
        }
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T s = CreateInstance<T>();
            settings.Add(s);
            return s;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => GetSetting<T>() != null;

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
            {
                if (s is T t)
                {
                    return t;
                }
            }
            return null;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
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

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class IntParameter : ParameterOverride<int>
    {
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    [Serializable]
    public sealed class ColorParameter : ParameterOverride<Color>
    {
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter saturation = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter hueShift = new FloatParameter();
        public FloatParameter postExposure = new FloatParameter();
        public FloatParameter temperature = new FloatParameter();
        public FloatParameter tint = new FloatParameter();
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
    }
}
