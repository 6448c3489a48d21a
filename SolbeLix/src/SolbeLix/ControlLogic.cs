/*
 * Each frame, reads the Unity input axes and buttons and forwards them to MenuLogic. Buttons
 * become A, back and start calls, and the stick is snapped to its dominant axis, calling PressX or
 * PressY with its sign every frame it stays past 0.3.
 */
using UnityEngine;

namespace SolbeLix {
	public class ControlLogic : MonoBehaviour {
		
		private static ControlLogic _instance;
		public static ControlLogic instance {
			get {return _instance;}
		}

		public float padX {get; private set;}
		public float padY {get; private set;}
		public float padRepeat {get; private set;}

		void Awake () {
			// Whichever instance wakes last becomes the shared instance.
			_instance = this;
			padX = 0.0f;
			padY = 0.0f;
			padRepeat = 0.0f;
		}

		void Update () {
			padX = 0.0f;
			padY = 0.0f;
			padX = Input.GetAxis ("Horizontal");
			padY = Input.GetAxis ("Vertical");
			//GamePad Buttons
			if (Input.GetKeyDown(KeyCode.JoystickButton0))
			{
				MenuLogic.instance.AButtonPressed();
			}
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton1))
			{
				MenuLogic.instance.BackButtonPressed();
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.JoystickButton10))
			{
				MenuLogic.instance.StartButtonPressed();
			}
			//gamepad left joystick
			if (Mathf.Abs(padX) > 0.3f && Mathf.Abs(padX) >= Mathf.Abs(padY)) {		
				float sign = Mathf.Sign(padX);
				padX = 1.0f*sign;
				padY = 0.0f;
				MenuLogic.instance.PressX(sign);
				// While the stick is held, padRepeat climbs by frame time and, once past 0.8,
				// drops back to 0.75.
				if (padRepeat > 0.8F) {
					padRepeat = 0.75F;
				} else {
					padRepeat += Time.deltaTime;
				}
			} else if (Mathf.Abs(padY) > 0.3f) {
				float sign = Mathf.Sign(padY);
				padX = 0.0f;
				padY = 1.0f*sign;
				MenuLogic.instance.PressY(sign);
				if (padRepeat > 0.8F) {
					padRepeat = 0.75F;
				} else {
					padRepeat += Time.deltaTime;
				}
			} else {		
				padX = 0.0f;
				padY = 0.0f;
				padRepeat = 0.0f;
			}
		}
	}
}
