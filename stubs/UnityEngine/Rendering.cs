// Stand-in for the Unity engine: a render pipeline's volume profile, with one effect, a Bloom. As the pipeline's
// effects have them, its parameters are public fields.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile;
    }

    public class VolumeProfile
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            foreach (var field in typeof(T).GetFields())
            {
                if (field.GetValue(component) is VolumeParameter parameter)
                {
                    parameter.overrideState = overrides;
                }
            }
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent
    {
    }

    public class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value;

        public VolumeParameter(T value) { this.value = value; }
    }

    public class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
    }
}
