/*
 * Cinemachine extension that, while Recenter is set, swings the camera around its follow target
 * toward the point behind the target, one damped step per frame in the Body stage, and clears
 * Recenter once less than 0.1 degrees remain.
 */
using UnityEngine;
using Cinemachine;
using Cinemachine.Utility;

public class Follow : CinemachineExtension
{
    public bool Recenter;
    public float RecenterTime = 0.5f;

    protected override void PostPipelineStageCallback(
        CinemachineVirtualCameraBase vcam,
        CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        if (stage != CinemachineCore.Stage.Body)
            return;

        Transform follow = vcam != null ? vcam.Follow : null;
        if (follow == null)
            return;

		if(Recenter)
		{
	        Vector3 up = vcam.State.ReferenceUp;
    	    float angle = (vcam.transform.position - follow.position)
        	    .ProjectOntoPlane(up).SignedAngle(-follow.forward.ProjectOntoPlane(up), up);

	        if(Mathf.Abs(angle) < 0.1f)
	        {
		        Recenter = false;
		        return;
	        }

		    // Damp gives the share of the remaining angle to turn this frame; a larger
		    // RecenterTime makes each step smaller.
		    float angleDamped = Damper.Damp(angle, RecenterTime, deltaTime);
	        Vector3 delta = state.RawPosition - follow.position;
    	    delta = Quaternion.AngleAxis(angleDamped, up) * delta;
	        state.RawPosition = follow.position + delta;
		}
    }
}
