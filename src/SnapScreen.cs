using UnityEngine;
using Cocos2D;

/// <summary>
/// Update also runs in the editor, so the overlay can toggle outside play mode.
/// </summary>
[ExecuteInEditMode]
public class SnapScreen : MonoBehaviour
{
		private static SnapScreen _instance = null;
		public Camera _snapCamera;
		private bool _isShown;
		private int _screenX;
		private int _screenY;

		/// <summary>
		/// If the prefab is missing, _instance stays null and no overlay exists. Show(false) starts
		/// it hidden with volume 1 and input on.
		/// </summary>
		public static void Initialize ()
		{	
				GameObject originalPrefab = Resources.Load<GameObject> ("QUAVIREX/SnapScreen");
		
				if (originalPrefab) {
						// Instantiate the prefab and keep it across scene loads
						GameObject newInstance = (GameObject)Instantiate (originalPrefab);
						_instance = newInstance.GetComponent<SnapScreen> ();
						_instance.Show (false);
						DontDestroyOnLoad (newInstance);
				}
		}

		/// <summary>
		/// Hiding restores volume 1 and input whatever they were before, and does not resume a
		/// paused game.
		/// </summary>
		private void Show (bool isShow)
		{
				_isShown = isShow;
		
				if (isShow) {
						/*
			      * To disable the game we do the following:
			      * a. mute the audio
			      * b. stop polling the device inputs
			      * c. pause current playing game state
			      * d. show snapping marker
			      */
						AudioListener.volume = 0;
						// Disable input poll.
						CCDirector.ReceiveInput = false;
			
						switch (BeeLeaderGlobal.sharedInstance ().gameState) {
						case BeeLeaderGameState.Game:
								// pause the game if it's not on night time
								BeeLeaderGameLayer gameLayer = BeeLeaderGameLayer.currentGameLayer ();
								// Night is left running; every other time state is paused.
								if (gameLayer.level.TimeState != TimeState.Night) {
										gameLayer.pauseGame();
								}
								break;
						case BeeLeaderGameState.Transition:
								// Pause the game once it's fully loaded.
								BeeLeaderTransitionLayer.Instance.onLoadComplete += PauseGame;
								break;
						}
			
						// Go ahead and show the Snap!
						foreach (Transform child in transform) {
								child.gameObject.SetActive (true);
						}
				} else {
						/*
			     *  To enable the game do the reverse of the disable
			     */
						// Re-Enable audio
						AudioListener.volume = 1;
						// Now enable input.
						CCDirector.ReceiveInput = true;
			
						// hide snap marker
						foreach (Transform child in transform) {
								child.gameObject.SetActive (false);
						}
				}//else
		}//Show

		private void Update ()
		{
				// Both fields start at 0, so the first Update with a non-zero screen size always
				// runs the check.
				if (_screenX != Screen.width || _screenY != Screen.height) {
						_screenX = Screen.width;
						_screenY = Screen.height;
						OnThisWindowSizeChanged (_screenX, _screenY);

						if (_snapCamera) {
								// Orthographic size follows the height in pixels.
								_snapCamera.orthographicSize = Screen.height;
						}
				}
		}

		private static void OnWindowSizeChanged (int windowWidth, int windowHeight)
		{
				//If the window size does change then re-check if we need to show the SNAP screen or hide it
				if (_instance) {
						_instance.OnThisWindowSizeChanged (windowWidth, windowHeight);
				}
		}

		private void OnThisWindowSizeChanged (int windowWidth, int windowHeight)
		{
				//@NOTE: 4:3 is the narrowest aspect ratio we support.
				if (windowHeight == 0 || ((float)windowWidth / (float)windowHeight) < 1.3323333f) {
						//show the snap screen
						Show (true);
				} else {
						Show (false);
				}
		}

		private void PauseGame ()
		{
				// Looked up again here because the transition may end without a game layer.
				if (BeeLeaderGameLayer.currentGameLayer () != null) {
						BeeLeaderGameLayer.currentGameLayer ().pauseGame ();
				}
		}
}
