// A plain stand-in for the store assets and engine namespaces the scripts name (not the real ones): they keep what is set; no water here.
using UnityEngine;

namespace EPOOutline
{
    public class Outlinable : MonoBehaviour
    {
        public class OutlineProperties
        {
            public bool Enabled { get; set; }
        }
        public OutlineProperties FrontParameters { get; } = new OutlineProperties();
        public OutlineProperties BackParameters { get; } = new OutlineProperties();
    }
}

namespace VisualDesignCafe.Rendering.Nature
{
    public class NatureRendererCameraSettings : MonoBehaviour
    {
        public bool Render { get; set; } = true;
        public float RenderDistance { get; set; }
        public bool RenderShadows { get; set; }
    }
}

namespace StylizedWater2
{
    public class WaterObject : MonoBehaviour
    {
        public static WaterObject Find(Vector3 position, bool rotationSupport) => null;
    }

    public static class Buoyancy
    {
        // No water: the level met is the start point itself.
        public static Vector3 FindWaterLevelIntersection(Vector3 origin, Vector3 direction, float maxDistance) => origin;
    }
}

// Named in a using, nothing called from them.
namespace SkyTraptors { internal class Placeholder { } }
namespace UnityEngine.Networking { internal class Placeholder { } }
namespace UnityEngine.SocialPlatforms { internal class Placeholder { } }
namespace UnityEngine.Rendering { internal class Placeholder { } }
