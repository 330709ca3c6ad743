using Foundation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ApplicationServices;

namespace Cocos2D {
    /// <summary>
    /// Shared director that owns the scene stack, frame timing, pause state, back-key handling and
    /// window-resize notification.
    /// </summary>
    public class CCDirector : UIKit.UIViewController 
	{
        [SerializeField] protected bool displayStats_;

        [SerializeField] protected CGSize winSizeInPoints_;
        protected CGSize winSizeInPixels_;

        public bool DisplayStats
        {
            get { return displayStats_; }
            set { displayStats_ = value; }
        }

        public enum ccDirectorProjection {
            KCCDirectorProjection2D = 0,
            KCCDirectorProjection3D,
            KCCDirectorProjectionCustom,
            
            KCCDirectorProjectionDefault = (KCCDirectorProjection3D)
        };
		
		public override void dealloc()
		{
			ccMacros.CCLOG("cocos2d: deallocing %@", this);
			
			// Clearing the static lets the next sharedDirector call create a new director.
			_sharedDirector = null;
	 		base.dealloc();
		}
	 	
		/** whether or not to receive events from input devices */
		private static bool cachedReceiveInput = false;
		public static bool ReceiveInput
		{
            get
            {
                return cachedReceiveInput; 
            }
			
			set
			{
                // An unchanged value returns early. A new value is always stored, but it reaches
                // CCTouchDispatcher and CCNode only while a shared director exists.
                if (cachedReceiveInput == value) { return; }
                cachedReceiveInput = value; 
                if (_sharedDirector != null) {
                    CCTouchDispatcher.ReceiveInput = value;
                    CCNode.ReceiveInput = value;
                }
			}
		}

        public void ForceWindowSizeUpdateInNumFixedUpdates(int numFixedUpdates)
        {
            StartCoroutine(DelayedWindowSizeUpdateCoroutine(numFixedUpdates));
        }

        System.Collections.IEnumerator DelayedWindowSizeUpdateCoroutine(int numFixedUpdates)
        {
            // A negative count is treated as 0. With 0, the update runs inside StartCoroutine
            // before it returns.
            if (numFixedUpdates < 0) { numFixedUpdates = 0; }
            for (int i = 0; i < numFixedUpdates; i++) { yield return new WaitForFixedUpdate(); }

            sharedDirector().ForceWindowSizeUpdate();
        }

        public void ForceWindowSizeUpdate() { 
            // Forcing notifies the listeners even when the screen size has not changed.
            UpdateWindowSize(force: true); 
        }

        protected virtual void Update()
        {
            HandleBackKey();

	        UpdateWindowSize();
        }


        #region Back Key Handling
        public delegate void OnBackKeyPressed();
        private OnBackKeyPressed winBackKeyPressed;

        /// Listeners are called when the back key is pressed.
        /// Without any listener the application quits.
        public void AddBackKeyListener(OnBackKeyPressed listener)
        {
            winBackKeyPressed += listener;
        }

        public void RemoveBackKeyListener(OnBackKeyPressed listener)
        {
            winBackKeyPressed -= listener;
        }

        private void HandleBackKey() {
            // Escape is the key Unity reports for the Android back button. If any listener is
            // registered, the application does not quit.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
                if (winBackKeyPressed != null) {
                    winBackKeyPressed();
                } else {
                    UnityEngine.Application.Quit();
                }
            }
        }
        #endregion Back Key Handling

        #region Window Resize Handling
        public delegate void OnWindowResize(int newWidth, int newHeight, float newAspectRatio);
        private OnWindowResize winResizeHandler;
        /// <summary>
        /// Both start at 0, so the first Update sees a change and notifies any listener already
        /// registered.
        /// </summary>
        private int actualWinWidth = 0; 
        private int actualWinHeight = 0;
        private bool windowResized  = false;

        public void AddWinResizeListener(OnWindowResize listener)
        {
            winResizeHandler += listener;
        }

        public void RemoveWinSizeListener(OnWindowResize listener)
        {
            winResizeHandler -= listener;
        }

        private void UpdateWindowSize(bool force = false)
        {
            // Reset on every call, so the flag only shows a change found by this call.
            windowResized = false;
            if (Screen.width != actualWinWidth) { 
                actualWinWidth = Screen.width; 
                windowResized = true; 
            }
            if (Screen.height != actualWinHeight) { 
                actualWinHeight = Screen.height; 
                windowResized = true; 
            }

            if (force || windowResized)
            {
                if (winResizeHandler != null)
                {
                    // The ratio is width over height, so 1920x1080 gives about 1.778. A height of
                    // 0 gives float infinity or NaN rather than an exception.
                    winResizeHandler(actualWinWidth, actualWinHeight, (float)actualWinWidth/(float)actualWinHeight);
                }
            }
        }
        #endregion Window Resize Handling

		#region Properties
		public CCScene RunningScene
		{
			get { return runningScene_; }
		}
		
		public virtual double AnimationInterval
		{
			get { return animationInterval_; }
			// The base setter only logs and stores nothing, so pause and resume change the
			// interval only in a subclass override.
			set { ccMacros.CCLOG("cocos2d: Director#setAnimationInterval. Override me"); }
		}
        
        [SerializeField] protected double animationInterval_;
        [SerializeField] protected double oldAnimationInterval_;

        public bool NextDeltaTimeZero
        {
            get { return nextDeltaTimeZero_; }
            set { nextDeltaTimeZero_ = value; }
        }

        public bool IsPaused 
        { 
			get { return isPaused_; }
		}

        public bool IsAnimating 
        { 
			get { return isAnimating_; }
		}


        public ccDirectorProjection Projection
        {
            get { return projection_; }
            // The setter ignores its value, so projection_ is changed only by direct field
            // assignment.
            set {}
		}

        public uint TotalFrames
        {
            get { return totalFrames_; }
        }

		public float SecondsPerFrame
		{
			get { return secondsPerFrame_; }
		}

		public bool SendCleanupToScene
		{
			get { return sendCleanupToScene_; }
		}

        public object NotificationNode
        {
            get { return notificationNode_; }
            set { notificationNode_ = value; }
        }

        public CCDirectorDelegate Delegate { get; set; }
        public CCScheduler Scheduler
        {
            get { return scheduler_; }
            set { scheduler_ = value; }
        }
        
        public CCActionManager ActionManager
        {
            get { return actionManager_; }
            set { actionManager_ = value; }
        }

        [SerializeField] protected uint frames_;
        [SerializeField] protected uint totalFrames_;
        [SerializeField] protected float secondsPerFrame_;
        [SerializeField] protected float accumDt_;
        [SerializeField] protected float frameRate_;


        [SerializeField] protected bool isPaused_;
        [SerializeField] protected bool isAnimating_;

        [SerializeField] protected CCScene runningScene_;

        [SerializeField] protected object notificationNode_;

        [SerializeField] protected CCScene nextScene_;
        [SerializeField] protected bool sendCleanupToScene_;

        [SerializeField] protected NSArray scenesStack_;

        [SerializeField] protected timeval lastUpdate_;
        
        //Delta time since last tick to main loop
        [SerializeField] protected float dt;

        [SerializeField] protected bool nextDeltaTimeZero_;

        [SerializeField] protected ccDirectorProjection projection_;

        [SerializeField] protected CCDirectorDelegate delegate_;

        #endregion Properties
		
		#region Director - Scene Management
		/**
		 *  @abstract Starts an animation
		 *  @warning  Don't call it if you create the window yourself.
		 */
		public virtual void startAnimation()
		{
			ccMacros.CCLOG("cocos2d: Director#startAnimation. Override me");
		}
		
		/**
		 *  @abstract Stops the animation
		 *  @warning  Don't call it if you create the window yourself.
		 */
		public virtual void stopAnimation()
		{
			ccMacros.CCLOG("cocos2d: Director#stopAnimation. Override me");
		}

		/** Enters the Director's main loop with the given Scene. */
		public virtual void runWithScene(CCScene scene)
		{
			pushScene(scene);
			startAnimation();
		}

		/** Replaces the running scene with a new one. The running scene is terminated.*/
		public void replaceScene(CCScene scene)
		{
			// Needs at least one scene on the stack. The top entry is overwritten, so the stack
			// depth stays the same.
			int index = scenesStack_.count();
			
			// Makes setNextScene call cleanup on the scene being replaced.
			sendCleanupToScene_ = true;
			scenesStack_[index - 1] = scene;
			nextScene_ = scene;
		}
		
		/** Pushes a scene to the stack. The current scene will not be Terminated. Scene will be Terminated only in the end of the application.*/
        protected void pushScene(CCScene scene)
		{

            // A pushed-over scene keeps its state: setNextScene calls onExit on it but not
            // cleanup.
            sendCleanupToScene_ = false;
			scenesStack_.addObject(scene);
			nextScene_ = scene;
		}

		/** Pops out a scene from the stack.
		 This scene will replace the running one.
		 The running scene will be deleted. If there are no more scenes in the stack the execution is terminated.
		 ONLY call it if there is a running scene.
		 */
        protected void popScene()
		{
			scenesStack_.removeLastObject();
			int c = scenesStack_.count();
			// Popping the last scene ends the director instead of choosing a next scene.
			if (c == 0)
			{
				end();
			}
			else
			{
				sendCleanupToScene_ = true;
				nextScene_ = (CCScene)scenesStack_.objectAtIndex(c - 1);
			}
		}
		
		/** Pops out all scenes from the stack until the root scene in the queue.
		 * This scene will replace the running one.
		 * If only the root scene is left, it is popped and the director ends.
		 */
		public void popToRootScene()
		{
			int c = scenesStack_.count();
			
			// only the root scene -> end
			if (c == 1)
			{
				scenesStack_.removeLastObject();
				end();
				return;
			}
			
			// pop stack until reaching the root scene
			while (c > 1)
			{
				CCScene current = (CCScene)scenesStack_.lastObject();
				
				// Only scenes that are running get the exit callbacks, but every popped scene gets
				// cleanup.
				if (current.isRunning)
				{
					current.onExitTransitionDidStart();
					current.onExit();
				}
					
				current.cleanup();
				
				scenesStack_.removeLastObject();
				c--;
			}
			
			nextScene_ = (CCScene)scenesStack_.lastObject();
			// The running scene was already cleaned up in the loop, so setNextScene must not clean
			// it up again.
			sendCleanupToScene_ = false;
		}
		
		
		/** calculates delta time since last time it was called */
		public virtual void calculateDeltaTime()
		{
			timeval now = new timeval();
			
			if (timeval.gettimeofday(ref now) != 0)
			{
				ccMacros.CCLOG("cocos2d: error in gettimeofday");
				dt = 0;
				return;
			}
			
			// new delta time. Re-fixed issue #1277
			if (nextDeltaTimeZero_)
			{
				// Gives exactly one frame a delta of 0, then clears the flag.
				dt = 0;
				nextDeltaTimeZero_ = false;
			}
			else
			{
				// Example: last at 10 s + 900000 us and now at 11 s + 100000 us gives 1 + (-0.8) =
				// 0.2 s. Max turns a backwards clock step into 0.
				dt = (now.tv_sec - lastUpdate_.tv_sec) + (now.tv_usec - lastUpdate_.tv_usec) / 1000000.0f;
				dt = Math.Max(0, dt);
			}
			
			lastUpdate_ = now;
		}

        public void purgeCachedData()
        {
            CCLabelBMFont.purgeCachedData();
			CCFileUtils.sharedFileUtils().purgeCachedEntries();
		}

        public float getZEye()
        {
            // Example: a pixel height of 768 with scale factor 1 gives about 664.0.
            return (winSizeInPixels_.height /1.1566f / ccMacros.CC_CONTENT_SCALE_FACTOR());
        }

        public virtual Vector2 convertToGL(Vector2 uiPoint)
        {
            ccMacros.CCLOG("CCDirector#convertToGL: OVERRIDE ME.");
            return CGGeometry.CGPointZero;
        }

        public virtual Vector2 convertToUI(Vector2 glPoint)
        {

            ccMacros.CCLOG("CCDirector#convertToUI: OVERRIDE ME.");
            return CGGeometry.CGPointZero;
        }

        public CGSize winSize()
        {
            return winSizeInPoints_;
        }

        public CGSize winSizeInPixels()
        {
            return winSizeInPixels_;
        }

		
		/**
		 * changes the projection size */
		public void reshapeProjection(CGSize newWindowSize)
		{
            // Points and pixels are set to the same size here.
            this.winSizeInPixels_ = winSizeInPoints_ = newWindowSize;
			
            Projection = this.projection_;
		}
		
		#endregion Director - Scene Management

        [SerializeField] protected CCScheduler scheduler_;
        [SerializeField] protected CCActionManager actionManager_;

        #region Singleton Constructor
        const string SingletonName = "Director (Cocos2D)";
        const string ActionManagerName = "Action Manager (Cocos2D)";
        static CCDirectorIOS _sharedDirector;
		
		/** returns a shared instance of the director */
		public static CCDirectorIOS sharedDirector()
		{
			if (_sharedDirector == null)
			{
                // The first call creates the director as an FLDirectorDisplayLink, and later calls
                // reuse it.
                _sharedDirector = GameObjectExtension.InstantiateAndAddTo<FLDirectorDisplayLink>(SingletonName, true);
			}
			
			return _sharedDirector;
		}
		
		protected override void init()
		{	
            base.init();

			ccMacros.CCLOG(string.Format("cocos2d: Using Director Type:{0}",
			                             GetType()));
			
			// scenes
			runningScene_ = null;
			nextScene_ = null;
			
			notificationNode_ = null;
			
			// 1 / 60 is about 0.0167 s. Both values start equal, so the saved interval is valid
			// before any pause.
			oldAnimationInterval_ = animationInterval_ = 1.0 / Constants.kDefaultFPS;
			scenesStack_ = NSArray.arrayWithCapacity(10);
			
			// Set default projection (3D)
			projection_ = ccDirectorProjection.KCCDirectorProjectionDefault;
			
			// projection delegate if "Custom" projection is used
			delegate_ = null;
			
			// FPS
			displayStats_ = false;
			frames_ = 0;
			totalFrames_ = 0;
						
			// paused ?
			isPaused_ = false;

            scheduler_ = new CCScheduler();
			actionManager_ = GameObjectExtension.InstantiateAndAddTo<CCActionManager>(ActionManagerName, true);
			
			// set default projection (3D)
			reshapeProjection(CGSize.CreateFromCGPoint(tk2dCamera.Instance.NativeResolution));

            // Keeps the director alive across Unity scene loads.
            DontDestroyOnLoad(gameObject);
		}
				
		#endregion
		
		#region Common
		
		public override string description()
		{
			return string.Format("<{0} = {1} | Size: {2} x {3}, view = {4}>", 
			                     this.GetType(),
			                     this,
			                     winSizeInPoints_.width,
			                     winSizeInPoints_.height,
			                     view);
		}

		#endregion Common

        public virtual void drawScene()
        {

        }

        public void calculateMPF()
        {
            timeval now = new timeval();

            timeval.gettimeofday(ref now);

            // Measures from lastUpdate_, so this must run before calculateDeltaTime overwrites it.
            secondsPerFrame_ = (now.tv_sec - lastUpdate_.tv_sec) + (now.tv_usec - lastUpdate_.tv_usec) / 1000000.0f;
        }
		
		#region Director - Cleanup
		
		/** End the life of director in the next frame. */
		public virtual void end()
		{
			// don't release the event handlers
			// They are needed in case the director is run again
			runningScene_.onExitTransitionDidStart();
			// Requires a running scene; a null runningScene_ makes these calls throw.
			runningScene_.onExit();
			runningScene_.cleanup();
			
			runningScene_ = null;
			nextScene_ = null;
			
			// remove all objects, but don't release it.
			// runWithScene might be executed after 'end'.
			scenesStack_.removeAllObjects();
			
			stopAnimation();
			
			delegate_ = null;
			
			if (view != null)
			{
				view = null;
			}

            CCLabelBMFont.purgeCachedData();
            CCAnimationCache.purgeSharedAnimationCache();
            CCSpriteFrameCache.purgeSharedSpriteFrameCache();
            CCFileUtils.sharedFileUtils().purgeCachedEntries();
		}

        #region Director - Pause / resume
        /** Pauses the running scene.
         The running scene will be _drawed_ but all scheduled timers will be paused
         While paused, the draw rate will be 4 FPS to reduce CPU consumption
         */
        public void pause()
        {
            // Returns early so a second pause does not overwrite the saved interval with 0.25.
            if (isPaused_)
            {
                return;
            }
            oldAnimationInterval_ = animationInterval_;

            // when paused, don't consume CPU
            AnimationInterval = 1 / 4.0;
            // 1 / 4.0 is 0.25 s, which is 4 frames per second. An integer 1 / 4 would give 0.
            isPaused_ = true;
        }

        /** Resumes the paused scene
         The scheduled timers will be activated again.
         The "delta time" will be 0 (as if the game wasn't paused)
         */
        public void resume()
        {
            if (!isPaused_)
            {
                return;
            }

            AnimationInterval = oldAnimationInterval_;

            // Resetting lastUpdate_ to now keeps the paused time out of the next delta.
            if (timeval.gettimeofday(ref lastUpdate_) != 0)
            {
                ccMacros.CCLOG("cocos2d: Director: Error in gettimeofday");
            }

            isPaused_ = false;
            dt = 0;
        }

	#endregion Director - Pause / resume

        protected void setNextScene()
        {
            // Both checks must be made before runningScene_ is replaced. nextScene_ must be
            // non-null.
            var runningIsTransition = runningScene_ == null ? false : runningScene_.isKindOfClass(typeof(CCTransitionScene));
            var newIsTransition = nextScene_.isKindOfClass(typeof(CCTransitionScene));

            // If it is not a transition, call onExit/cleanup
            if (runningScene_ != null && !newIsTransition)
            {
                runningScene_.onExitTransitionDidStart();
                runningScene_.onExit();

                // issue #709. the root node (scene) should receive the cleanup message too
                // otherwise it might be leaked.
                if (sendCleanupToScene_)
                {
                    runningScene_.cleanup();
                }
            }

            runningScene_ = nextScene_;

            nextScene_ = null;

            // When the outgoing scene was a transition, the new scene's onEnter is not called
            // here.
            if (!runningIsTransition)
            {
                runningScene_.onEnter();
                runningScene_.onEnterTransitionDidFinish();
            }

            // framework specific clean-up
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
		#endregion 
	}
	
}
