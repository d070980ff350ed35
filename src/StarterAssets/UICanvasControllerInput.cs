/*
 * Relays on-screen control events to a StarterAssetsInputs component. It limits the move and look
 * vectors and derives the sprint state and extra look sensitivity from how far the stick is
 * pushed.
 */
using UnityEngine;

namespace StarterAssets
{
	public class UICanvasControllerInput : MonoBehaviour
	{
		[Header("Output")]
		public StarterAssetsInputs starterAssetsInputs;
		bool isrun ;
		
		public void VirtualMoveInput(Vector2 dir)
		{
			bool orig = isrun;
			// Deflection over 0.75 counts as running, and SprintInput fires only when that
			// changes, so 0.5 then 0.8 sends true once.
			if (dir.magnitude > 0.75f) {
				isrun = true;
			} else {
				isrun = false ;
			}
			if (dir.magnitude > 1)
			{
				dir = dir.normalized;
			}
			starterAssetsInputs.MoveInput(dir);

			if (orig != isrun) {
				starterAssetsInputs.SprintInput(isrun) ;
			}
		}

		public void VirtualLookInput(Vector2 dir)
		{
			float fsens = 0;
			if (dir.x > 1) {
				dir.x = 1;
			}
			if (dir.x < -1) {
				dir.x = -1;
			}
			if (dir.y > 1) {
				dir.y = 1;
			}
			if (dir.y < -1) {
				dir.y = -1;
			}
			// Extra sensitivity starts past 0.7 horizontal deflection: x = 1 gives (1 − 0.7) × 3.3
			// ≈ 0.99, and x = 0.6 gives 0.
			float ax = Mathf.Abs(dir.x);
			if (ax > 0.7f) {
				fsens = ax - 0.7f;
			}
			starterAssetsInputs.LookInput(new Vector2(dir.x, dir.y), fsens * 3.3f);
		}

		public void VirtualJumpInput(bool virtualJumpState)
		{
			starterAssetsInputs.JumpInput(virtualJumpState);
		}

		public void VirtualPickupInput(bool virtualPickupState)
		{
			starterAssetsInputs.PickupInput(virtualPickupState);
		}
		public void VirtualAttackInput(bool virtualAttackState)
		{
			starterAssetsInputs.AttackInput(virtualAttackState);
		}
		public void VirtualBack(bool virtualBackState)
		{
			starterAssetsInputs.BackInput(virtualBackState);
		}
		public void VirtualSprintInput(bool virtualSprintState)
		{
			starterAssetsInputs.SprintInput(virtualSprintState);
		}
		
	}
}
