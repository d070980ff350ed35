using UnityEngine;

namespace StarterAssets
{
	/// <summary>
	/// The local player's input: the joysticks and the host write here, FirstPersonController reads my.
	/// </summary>
	public class StarterAssetsInputs : MonoBehaviour
	{
		public Myinput my = new Myinput();

		public void MoveInput(Vector2 newMoveDirection)
		{
			my.move = newMoveDirection;
		}

		// A stick pushed far turns faster: sensitivity adds to the plain look.
		public void LookInput(Vector2 newLookDirection, float sensitivity)
		{
			my.look = newLookDirection * (1 + sensitivity);
		}

		public void JumpInput(bool newJumpState)
		{
			my.jump = newJumpState;
		}

		public void SprintInput(bool newSprintState)
		{
			my.run = newSprintState;
		}

		public void PickupInput(bool newPickupState)
		{
			my.pickup = newPickupState;
		}

		public void AttackInput(bool newAttackState)
		{
			my.attack = newAttackState;
		}

		public void BackInput(bool newBackState)
		{
			my.back = newBackState;
		}
	}
}
