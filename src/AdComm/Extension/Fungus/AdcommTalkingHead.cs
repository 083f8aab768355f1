/*
 * Say command that, after the base Say command has run, moves the say dialog vertically by the
 * configured fraction of 550 local units.
 */
using System.Linq;
using UnityEngine;
using Fungus;

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Show a talking head say dialogue
	/// </summary>
	[CommandInfo("AdComm",
				 "TalkingHead",
				 "Show a talking head say dialogue")]
	[AddComponentMenu("")]
	public class AdcommTalkingHead : Say
	{
		[SerializeField]
		//Description in Inspector
		[Range(-1.0f, 1.0f)]
		[Tooltip("Sets the vertical position on the screen using a percentage from -1 (top of screen) to +1 (bottom of screen)")]
		protected float verticalPosition;

		public override void OnEnter()
		{
			base.OnEnter();
			SetPositionOnScreen();
		}

		private void SetPositionOnScreen()
		{
			// For example, a verticalPosition of 0.5 gives y = 275; x and z are set to 0.
			Vector3 newPos = new Vector3(0.0f, verticalPosition * 550f ,  0.0f);
			setSayDialog.gameObject.transform.localPosition = newPos;
		}
	}
}
