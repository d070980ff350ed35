// A plain stand-in for the Cinemachine package (not the real one): the camera extension's callback and the utilities it calls.
using System;
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public Vector3 RawPosition;
        public Vector3 ReferenceUp;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow { get; }
        public CameraState State { get; } = new CameraState { ReferenceUp = Vector3.up };
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}

namespace Cinemachine.Utility
{
    public static class Damper
    {
        // The share of initial to move this frame, so that 99% of it is covered after dampTime.
        public static float Damp(float initial, float dampTime, float deltaTime)
        {
            if (dampTime <= 0 || MathF.Abs(initial) < 1e-4f)
                return initial;
            if (deltaTime <= 0)
                return 0;
            return initial * (1 - MathF.Exp(-MathF.Log(100) * deltaTime / dampTime));
        }
    }

    public static class UnityVectorExtensions
    {
        public static Vector3 ProjectOntoPlane(this Vector3 vector, Vector3 planeNormal)
            => vector - Vector3.Dot(vector, planeNormal) * planeNormal;

        // Degrees from v1 to v2, negative when the turn goes against the axis up.
        public static float SignedAngle(this Vector3 v1, Vector3 v2, Vector3 up)
        {
            Vector3 c = Vector3.Cross(v1, v2);
            float a = MathF.Atan2(c.magnitude, Vector3.Dot(v1, v2)) * 180 / MathF.PI;
            return Vector3.Dot(c, up) < 0 ? -a : a;
        }
    }
}
