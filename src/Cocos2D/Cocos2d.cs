using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Cocos2D;
using ApplicationServices;
using Foundation;

namespace Cocos2D
{
	[System.SerializableAttribute()]
	public class CCNode : NSBehaviour
	{
		public const int kCCNodeTagInvalid = -1;
		
		[UnityEngine.SerializeField()]
		GameObject	parentAnchor;
		[UnityEngine.SerializeField()]
		private float		rotation_;
		[UnityEngine.SerializeField()]
		protected Vector3	position_;
		[UnityEngine.SerializeField()]
		protected Vector2	anchorPointInPoints_;
		[UnityEngine.SerializeField()]
		protected Vector2	anchorPoint_;
		[UnityEngine.SerializeField()]
		protected CGSize	contentSize_;
		[UnityEngine.SerializeField()]
		protected int		zOrder_;
		[UnityEngine.SerializeField()]
		protected NSArray	children_;
		[UnityEngine.SerializeField()]
		private CCNode		parent_;
		[UnityEngine.SerializeField()]
		protected int		tag_;
		[UnityEngine.SerializeField()]
		protected object	userData_;
		[UnityEngine.SerializeField()]
		protected object	userObject_;
		[UnityEngine.SerializeField()]
		protected uint		orderOfArrival_;
		[UnityEngine.SerializeField()]
		protected CCScheduler		scheduler_;
		[UnityEngine.SerializeField()]
		protected CCActionManager	actionManager_;
		[UnityEngine.SerializeField()]
		protected bool		isRunning_;
		[UnityEngine.SerializeField()]
		protected bool		visible_;
		[UnityEngine.SerializeField()]
		protected bool		ignoreAnchorPointForPosition_;
		[UnityEngine.SerializeField()]
		protected bool		isReorderChildDirty_;
		
		public static bool ReceiveInput = true;																			// global switch, if true then implemented touch events receive touches

		
		/// <summary>the X axis of the camera who will see the object</summary>
		public static readonly Vector3 AXIS = Vector3.back;
		
		///  order in which the nodes are visited
		private static uint globalOrderOfArrival = 1;
		
		// the parentAnchor object keeps the node aligned with the camera
		protected GameObject		ParentAnchor		{	get { return parentAnchor; }	}
		
		new public string name
		{
			set
			{
				base.name = value;
				if(parentAnchor != null)
					parentAnchor.name = value = value+"_Anchor";
			}
			get
			{
				return base.name;
			}
		}
		protected string DefaultName	{	get { return GetType().Name;	}	}	// return the name of the class

        private IEnumerator scheduleOnceDelay(Action selector, float delay)
        {
            yield return new WaitForSeconds(delay);
            selector();
        }
		
		protected virtual void updateThisGameObjectPosition()
		{
			if(ignoreAnchorPointForPosition)	// Sets the position of the gameObject only
				transform.localPosition = 	new Vector3(contentSize_.width/2, contentSize_.height/2	, transform.localPosition.z);	// remains at mid screen
			else								// sets the position of the gameObject relative to the ParentAnchor
				transform.localPosition = 	new Vector3(anchorPointInPoints_.x, anchorPointInPoints_.y	, transform.localPosition.z);
		}
		
		/// <summary>
		/// updates the localPosition.z of the gameObjects to reflect their zOrder value
		/// </summary>
		protected void updateZOrderOfChildren()
		{
			if(children == null) return;
			
			CCNode child;
			for(var i=0; i<children.count(); i++)
			{
				child = (CCNode)children[i];
				// Each child's z is -2 times (arrival order + the child's zOrder), so
				// later-arriving or higher-ordered children get a more negative z. For example,
				// arrival 3 with zOrder 1 gives (3+1)*-2 = -8. The long cast keeps
				// a negative zOrder from being mixed into unsigned arithmetic.
				child.vertexZ = (child.orderOfArrival + (long)child.zOrder)*(-2);		// this ensures that the z value of the gameObject incorporates its zOrder & sibling number
			}
		}
		/// <summary>
		/// Reset only when no nodes rely on the current numbering, or new children may share z
		/// values with old ones.
		/// </summary>
		public static void resetGlobalOrderOfArrival() { globalOrderOfArrival = 1; }	//  _globalOrderOfArrival==1 means zero children
		
		private void setVisibleRDI(bool value)
		{
			// The renderer is written only when its state actually differs.
			if(renderer != null && renderer.enabled != value)
				renderer.enabled = value;
			
			for(int idx=0; idx<children.count(); idx++)
				((CCNode)children[idx]).setVisible(value, true);
		}

		public void setLayerRecursive(int layer)
		{
			setLayer(layer);
			for(int idx=0; idx<children.count(); idx++)
				((CCNode)children[idx]).setLayerRecursive(layer);
		}

		public void setLayer(int layer)
		{
			gameObject.layer = layer;
			// The anchor is moved to the same layer so both objects render together.
			parentAnchor.gameObject.layer = layer;
		}

		public void forEachRecursive<T>(Action<T> action) where T : CCNode	// where T : not null
		{
			// Visiting is pre-order: this node first, then each child subtree in array order.
			if(this is T)														// if the type of this instance is the same as or subclasses the parameter creates an "as" alias for this instance, else returns null

				action(this as T);												// pass in a cast to an alias for this instance, the compiler notices that the paramater is the same as this instances alias, and so does not have to copy this instance

			for(int idx=0; idx<children.count(); idx++)
				((CCNode)children[idx]).forEachRecursive(action);

		}
		
		
		#region Properties
		
		public int zOrder
		{
			get { return zOrder_; }
			set
			{
				zOrder_ = value;
				// Changing the order through the property re-sorts the child under its parent and
				// gives it a new arrival number.
				if(parent_ != null)
					parent_.reorderChild(this, value);
			}
		}
		/// <summary>
		/// vertexZ sets only the anchor's local z and leaves x and y alone.
		/// </summary>
		float	vertexZ { set { var pos = ParentAnchor.transform.localPosition; pos.z = value; ParentAnchor.transform.localPosition = pos;	} }

		/// <summary>
		/// Rotation is about AXIS and skips the transform write when the value is unchanged.
		/// </summary>
		public float	rotation { get { return rotation_; } set { if(rotation_==value) return; rotation_=value; parentAnchor.transform.localRotation = Quaternion.AngleAxis(rotation_, AXIS); } }

		/// <summary>
		/// Uniform scale keeps the anchor's z scale. Reading scale returns scaleX only.
		/// </summary>
		public float	scale	{ get { return scaleX;	} set { parentAnchor.transform.localScale = new Vector3(value, value, parentAnchor.transform.localScale.z); } }
		
		public float scaleX{ get {return parentAnchor.transform.localScale.x;} set { parentAnchor.transform.localScale =             new Vector3(value, parentAnchor.transform.localScale.y, parentAnchor.transform.localScale.z); } }

		public float scaleY{ get {return parentAnchor.transform.localScale.y;} set { parentAnchor.transform.localScale = 			new Vector3(parentAnchor.transform.localScale.x, value, parentAnchor.transform.localScale.z); } }
		
		public Vector2 position   
		{ 
			// The getter reads the live anchor transform, not position_.
			get { return (Vector2)parentAnchor.transform.localPosition; }  
			set { position_ = value; parentAnchor.transform.localPosition = new Vector3(position_.x, position_.y, parentAnchor.transform.localPosition.z); }
		}
		
		public NSArray children
		{
			get
			{
				// children is allocated on first read, so it is never null through this property.
				if(children_ == null)
					childrenAlloc();
				return children_;
			}
		}
		
		public bool	visible()	{	return visible_;	}
		/// <summary>
		/// </summary>
		/// <param name='alsoSetChildren'>
		/// If <c>true</c> also set children.<br/>
		/// </param>
		public void	setVisible(bool value, bool alsoSetChildren=true)	{	visible_ = value; if(alsoSetChildren) setVisibleRDI(value);}
		
		public virtual Vector2 anchorPoint
		{
			get	{ return anchorPoint_; }
			set
			{
				// An unchanged anchor point returns early, with no recomputation or repositioning.
				if(CGGeometry.CGPointEqualToPoint(value, anchorPoint))
					return;
				
				anchorPoint_ = value;
				// The anchor in points is the content size scaled by the normalized anchor. For
				// example, 100x50 with (0.5,0.5) gives (50,25).
				anchorPointInPoints_ = CGPointExtension.ccp(contentSize_.width * anchorPoint_.x, contentSize_.height * anchorPoint_.y);
                updateThisGameObjectPosition();
			}
		}	//anchorPoint
		
		public Vector2 anchorPointInPoints	{	get	{	return anchorPointInPoints_;	}	}

		public CGSize contentSize()	{	return contentSize_;	}
		public void setContentSize(float width, float height)
		{
			if( width != contentSize_.width || height != contentSize_.height)
			{
				contentSize_.width  = width;
				contentSize_.height = height;
				anchorPointInPoints_.Set(contentSize_.width * anchorPoint.x, contentSize_.height * anchorPoint.y);
			}
		}
		
		public virtual void setContentSize(CGSize value)
		{
			if(!CGGeometry.CGSizeEqualToSize(value, contentSize_))
			{
				contentSize_ = value;
				// The offset is recomputed here, but the gameObject is not repositioned.
				anchorPointInPoints_ = CGPointExtension.ccp(contentSize_.width * anchorPoint.x, contentSize_.height * anchorPoint.y);
			}
		}
		
		public bool	isRunning
		{
			get	{	return isRunning_;	}
			protected set
			{
				isRunning_ = value;
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).isRunning = value;
			}
		}
		
		public new CCNode parent
		{
			get	{	return parent_;	}
			set
			{
				if(value != null)
				{
					// The anchor is nested under the parent's anchor, so parent moves, rotations
					// and scales carry over to it.
					parentAnchor.transform.parent = value.parentAnchor.transform;																																	// Pins the parentAnchor to stay with the parent: Note this allows NGUI to mediate whether or not nodes are rendered= (for improved menu/button control), the alternate NSBehaviour method does not allow NGUI to participate, note if NSBehaviour is used, buttons G:ameObjects must reside under the child node gameObject, note this is created under this gameObject, NGUI uses the parentRelative hierarchy as to gameObject ordering
					// This places the anchor in world space at the parent's anchor plus the stored
					// position.
					parentAnchor.transform.position = value.parentAnchor.transform.position + position_; 																											// Sets the initial position of the parentAnchor which was pinned to its parent, note that the gameObject is adjusted later
					parentAnchor.transform.rotation = value.parentAnchor.transform.rotation * Quaternion.AngleAxis(rotation_, CCNode.AXIS);			// sets the rotation of the parentAnchor which was pinned to its parent, note that the gameObject is adjusted later
					// The whole subtree takes the layer of the parent's gameObject.
					setLayerRecursive(value.gameObject.layer);
				}
				else
					parentAnchor.transform.parent = null;

				parent_ = value;
			}
		}	// property parent
		
		public bool	ignoreAnchorPointForPosition
		{
			get	{	return ignoreAnchorPointForPosition_;	}
			set
			{
				if(value!=ignoreAnchorPointForPosition_)
				{
					ignoreAnchorPointForPosition_ = value;
					anchorPoint = anchorPoint;				// triggers update to _transformMatrix
				}
			}
		}
		
		public int	blTag		// do not use, for compatibility with cocos2d (Obj C) library, only
		{
			set
			{
				tag_ = value;
			}
			get
			{
				return tag_;
			}
		}
		
		public object userData
		{
			set
			{
				userData_ = value;
			}
			get
			{
				return userData_;
			}
		}

		public object userObject
		{
			set
			{
				userObject_ = value;
			}
			get
			{
				return userObject_;
			}
		}
		
		public uint orderOfArrival
		{
			set
			{
				orderOfArrival_ = value;
			}
			get
			{
				return orderOfArrival_;
			}
		}
		
		public CCActionManager	actionManager
		{
			set
			{
				// Actions on the old manager are removed before switching, so none stay registered
				// with a manager this node no longer uses.
				if(value!=actionManager_)
				{
					stopAllActions();
					actionManager_ = value;
				}
			}
			get
			{
				return actionManager_;
			}
		}
		public CCScheduler	Scheduler
		{
			set
			{
				if(value!=scheduler_)
				{
					scheduler_ = value;
				}
			}
			get
			{
				return scheduler_;
			}
		}
		#endregion Properties
		
		// Note that since the layer has an empty renderer, i.e. not a CCSpriteFrame that is itself a renderer, it is not being culled until cocos2D is engaged
		/// <summary>
		/// Instatiates a CCNode
		/// All initialization occurs in the inherited Awake() method. This overrides the SpriteFrame parent class
		/// </summary>
		/// <returns>
		/// A <see cref="CCNode"/>
		/// </returns>
		public static CCNode node()
		{
			return GameObjectExtension.Instantiate<CCNode>(false);
		}
		
		/// <summary>
		/// Inits this instance
		/// </summary>
		protected override void init()
		{
			base.init();
			
			parentAnchor = new GameObject();
			// The anchor takes over the node's former parent, so the node keeps its place in the
			// hierarchy.
			parentAnchor.transform.parent = gameObject.transform.parent;		// this CCNode's gameObject might have been previously parented to CCDirector.. cocos.Director
			// From here on, position, rotation and scale are applied to the anchor, and the
			// gameObject holds only the anchor-point offset.
			gameObject.transform.parent = parentAnchor.transform;				// with this CCNode.gameObject now aligned under parentAnchor, parentAnchor can modify the location of this CCNode.gameObject: UIPanels (of NGUI) can render CCNode.gameObject GameObjects as split panels, and NGUI PinAnchor controls can apply to CCNode.gameObject GameObjects.
			
			name = DefaultName;
			isRunning_ = false;
			
			rotation_ = 0.0f;
			// scale writes the anchor's transform, so it must come after the anchor exists.
			scale = 1.0f;
			
				position_ = CGGeometry.CGPointZero;									// the position is the point at which the anchor is positioned, therefore it should be CGPointZero, as the anchor is also CGPointZero
				contentSize_ = CGGeometry.CGSizeZero;
				// Both fields end up zero. The setter returns early when the value is unchanged
				// and does not recompute the offset.
				anchorPointInPoints_ = anchorPoint = CGGeometry.CGPointZero;
				ignoreAnchorPointForPosition_ = false;
			
			setVisible(true);
	
			tag_ = CCNode.kCCNodeTagInvalid;
			zOrder = 0;
			
			children_ = null;

			userData_ = null;
			userObject_ = null;
		
			orderOfArrival_ = 0;
			
			// Every node shares the director's action manager and scheduler.
			CCDirector dir = CCDirector.sharedDirector();
				actionManager = dir.ActionManager;
				Scheduler = dir.Scheduler;
		}
	
		/// <summary>
		/// stops all actions of this node and all children
		/// removes registration of this node as a target for each action of any children
		/// </summary>
		public virtual void cleanup()
		{
			// Actions are stopped before children are recursed and before this node is torn down.
			stopAllActions();
			if(children != null)
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).cleanup();
			// cleanup ends in dealloc, so a cleaned node is not reusable.
			dealloc();
		}
		
		public override string description()
		{
			return string.Format("<{0} = {1} | Tag = {2}>", typeof(CCNode).FullName, this, tag_);
		}
		
		/// <summary>
		///  Destructor
		/// </summary>
		public override void dealloc()
		{
			// Child anchors are parented under this node's anchor. They are unhooked first so that
			// destroying the anchor does not take their hierarchy with it.
			if(children_ != null)
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).parent = null;		// PinAnchor aligns with the parent, parent recursively PinAnchors the child

			// Destroying the anchor also destroys this gameObject, which is parented beneath it.
			Destroy(parentAnchor);
			
			base.dealloc();
		}
		
		
		// lazy allocs		
		private void	childrenAlloc()
		{
			children_ = NSArray.arrayWithCapacity(4);
		}
		
		public CCNode	getChildByTag(int aTag)
		{
			for(int idx=0; idx<children.count(); idx++)
			{
				CCNode child = (CCNode)children[idx];
				// The first child with a matching tag wins. Duplicate tags shadow the later ones.
				if(child.blTag == aTag)
					return child;
			}
			return null;
	
		}
		
		/// <summary>
		/// "add" logic MUST only be in onEnter and onExit, use onEnterTransitionDidFinish to enable code to be run only after entering the scene.
		/// </summary>
		public virtual void addChild(CCNode child, int z, int aTag)
		{
			if(children_ == null)
				childrenAlloc();
			insertChild(child, z);		// inserts child(node) in NSArray children
			
			child.blTag = aTag;
			child.parent = this;
			// The arrival counter increases on every add and reorder, and the z formula depends on
			// it.
			child.orderOfArrival = globalOrderOfArrival++;
			
			// A child added to a running node enters immediately. Otherwise it enters when this
			// node enters.
			if(isRunning_)
			{
				child.onEnter();
				child.onEnterTransitionDidFinish();
			}
		}	//addChild
		
		public void addChild(CCNode child, int z) { addChild(child, z, child.blTag); }
		public void addChild(CCNode child) { addChild(child, child.zOrder, child.blTag); }
		
		
		public void removeFromParentAndCleanup(bool cleanup)
		{
			if(parent != null)
				parent_.removeChild(this, cleanup);
		}
		
		public virtual void	removeChild(CCNode child, bool cleanup)
		{
			if(child == null) return;
			
			// Only a direct child is detached. Other nodes are ignored.
			if(children_.containsObject(child))		// if the child is contained in the NSArray children.. note that this assumes that at maximum the child is only once contained in the NSArray children
				detachChild(child, cleanup);
		}
		
		public void removeChild(int aTag, bool cleanup)
		{
			CCNode child = getChildByTag(aTag);
			if(child == null)
				ccMacros.CCLOG("cocos2d: removeChildByTag: child not found!");
			else
				removeChild(child, cleanup);
		}
		
		public virtual void removeAllChildrenWithCleanup(bool cleanup) 
		{
			// not using detachChild improves speed here
			for(int idx=0; idx<children.count(); idx++)
			{
				CCNode child = (CCNode)children[idx];
				
				// Exit callbacks run only for a running parent and always before cleanup. The
				// parent is cleared last.
				if(isRunning_)
				{
					child.onExitTransitionDidStart();
					child.onExit();
				} 
				
				if(cleanup)
					child.cleanup();
				
				// set parent nil at the end (issue #476)
				child.parent = null;		// PinAnchor aligns the child with the child's parent's parentAnchor gameObjectTransform: it will not "unpin" when set null, rather will revert to the CCNode's parentAnchor GameObject, parentAnchor transforms are recursively parented with the CCNode's parent: unpinning occurs from CCDirector
				
			}
			
			// clear children NSArray
			children_.removeAllObjects();
	
			// This detaches only the transforms directly under gameObject, not those under the
			// anchor.
			gameObject.transform.DetachChildren();		// Optional? to prevent any Unity3D Editor weirdness if child transforms are parentAnchored
		}
		
		private void detachChild(CCNode child, bool doCleanup) 
		{
			// IMPORTANT:
			//  -1st do onExit
			//  -2nd cleanup
			if(isRunning_)
			{
				child.onExitTransitionDidStart();
				child.onExit();
			} 
			
			// If you don't do cleanup, the child's actions will not get removed and the
			// its scheduledSelectors_ dict will not get released!
			if(doCleanup)
				child.cleanup();
			
			// set parent nil at the end (issue #476)
			child.parent = null;		// PinAnchor aligns the child with the child's parent's parentAnchor gameObjectTransform: it will not "unpin" when set null, rather will revert to the CCNode's parentAnchor GameObject, parentAnchor transforms are recursively parented with the CCNode's parent: unpinning occurs from CCDirector
			
			children_.removeObject(child);			// remove this child from this CCNode's children NSArray
		}
		
		private void insertChild(CCNode child, int z)
		{
			isReorderChildDirty_=true;
			children.addObject(child);
			// The zOrder setter reorders under whatever parent_ is current, since parent is only
			// assigned on the next line.
			child.zOrder = z;
			child.parent = this;
		}
		
		public virtual void reorderChild(CCNode child, int z)
		{
			isReorderChildDirty_=true;
			// A fresh arrival number makes the reordered child sort after its siblings of the same
			// z.
			child.orderOfArrival = globalOrderOfArrival++;
			// This writes the field directly, because the zOrder setter calls back into
			// reorderChild.
			child.zOrder_ = z;
			sortAllChildren();
		}
		
		public virtual void sortAllChildren()
		{
			if(isReorderChildDirty_)
			{
				isReorderChildDirty_=false;
				updateZOrderOfChildren();
			}
		}
		
		/// <summary>
		/// "update" logic MUST only be on update, use onEnter for initialization.
		/// </summary>
		private void Start()
		{
			// Children are z-sorted before this node enters, on Unity's first frame for this
			// object.
			sortAllChildren();
			onEnter();
		}
		
		public virtual void onEnter()
		{
			resumeSchedulerAndActions();
			isRunning_ = true;
		}
		
		public virtual void onEnterTransitionDidFinish()
		{
			if(children != null)
			{
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).onEnterTransitionDidFinish();
			}
		}
		
		public virtual void onExit()
		{
			pauseSchedulerAndActions();
			// onExit pauses and recurses into children, whereas onEnter acts on this node only.
			isRunning_ = false;
	
			if(children != null)
			{
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).onExit();
			}
		}
		
		public virtual void onExitTransitionDidStart()
		{
			if(children != null)
			{
				for(int idx=0; idx<children.count(); idx++)
					((CCNode)children[idx]).onExitTransitionDidStart();
			}
		}
		
		public CCAction	runAction(CCAction action)
		{
			if(actionManager_ == null)
				return null;
			// A node that is not running queues its action paused, and onEnter resumes it.
			actionManager_.addAction(action, this, !isRunning_);
			return action;
		}
		
		public void	stopAllActions()
		{
			if(actionManager_ == null)
				return;
			actionManager_.removeAllActionsFromTarget(this);
		}
		
		public void	stopAction(CCAction action)
		{
			if(actionManager_ == null)
				return;
			actionManager_.removeAction(action);
		}
		
		public void	stopActionByTag(int aTag)
		{
			if(actionManager_ == null)
				return;
			actionManager_.removeActionByTagTarget(aTag, this);
		}
		
		public CCAction	getActionByTag(int aTag)
		{
			if(actionManager_ == null)
				return null;
			return actionManager_.getAction(aTag, this);
		}
		
		public int	numberOfRunningActions()
		{
			if(actionManager_ == null)
				return 0;
			return actionManager_.numberOfRunningActionsInTarget(this);
		}
		
		public void	scheduleUpdate() { scheduleUpdateWithPriority(0); }
		/// <summary>
		/// The priority is ignored. This only flips isRunning on this node and all of its
		/// descendants.
		/// </summary>
		public void	scheduleUpdateWithPriority(int priority) { isRunning = true; }
		public void	unscheduleUpdate() { isRunning = false; }
		
		/// <summary>
		/// The selector runs once, immediately, and is not repeated.
		/// </summary>
		public void	schedule(Action selector)	{ selector(); }
		/// <summary>
		/// The delay runs as a Unity coroutine, so it stops if this GameObject is disabled or
		/// destroyed before it fires.
		/// </summary>
		public void	scheduleOnce(Action selector, float delay)	 { StartCoroutine(scheduleOnceDelay(selector, delay)); }
		
		public void	resumeSchedulerAndActions()
		{
			actionManager_.resumeTarget(this);
		}
		
		public void	pauseSchedulerAndActions()
		{
			actionManager_.pauseTarget(this);
		}
		
		
		/// <summary>
		///  returns a "local" coordinate converted from a "world" coordinate.
		/// <p>
		///  The "local" coordinate is relative to database extents, that is, the anchor point..
		/// <p>
		///  The "world" coordinate is relative to the Unity3D GameObject, which are based on the current camera and yon settings (for 2D sprites)
		/// @since v0.7.1
		/// </summary>
		public virtual Vector2 convertToNodeSpace(Vector2 worldPoint)
		{
			// Node space here is the anchor's space. The AR variants use the gameObject, which is
			// offset by the anchor point.
			Vector2 ret = parentAnchor.transform.InverseTransformPoint(worldPoint);

			return ret;
		}
		
		/// <summary>
		/// returns a "world" coordinate from a "local" coordinate.
		/// <p>
		/// See convertToNodeSpace for description of "world" and "local" coordinates
		/// @since v0.7.1
		/// </summary>
		public Vector2 convertToWorldSpace(Vector2 nodePoint)
		{
			Vector2 ret= (Vector2)parentAnchor.transform.TransformPoint(nodePoint);		// returns nodePoint on the screen in local screenPixels where (0,0) = bottom left corner of screen
			
			return ret;
		}
		
		public Vector2 convertToNodeSpaceAR(Vector2 worldPoint)
		{
			return (Vector2)transform.InverseTransformPoint(worldPoint);
		}
		
		public Vector2 convertToWorldSpaceAR(Vector2 nodePoint)
		{
			return (Vector2)transform.TransformPoint(nodePoint);
		}
		
		
	}	// end of class CCNode


	/// <summary>
	/// Particle Batch Node : CCNode
	/// </summary>
	public class CCParticleBatchNode : CCNode, CCBlendProtocol, CCTextureProtocol
    {
		private CCTextureAtlas textureAtlas_;

        #region Properties
		public CCTextureAtlas textureAtlas { get { return textureAtlas_; } set { textureAtlas_ = value; } }
		#endregion Properties
		
        /// <summary>
        /// creates a particle batch node
        /// </summary>
        /// <returns></returns>
        public new static CCParticleBatchNode node()
        {
            return GameObjectExtension.Instantiate<CCParticleBatchNode>(false);
        }

        /// <summary>
        /// creates a CCParticleBatchNode
        /// </summary>
        /// <param name="fileImage">image file containing the particles</param>
        /// <param name="capacity">capacity of particles</param>
        /// <returns>new CCParticleBatchNode</returns>
        public static CCParticleBatchNode batchNodeWithFile(string fileImage, int capacity)
        {
            CCParticleBatchNode p = node();
            p.initWithFile(fileImage, capacity);
            return p;
        }

        /// <summary>
        /// initializes the particle
        /// </summary>
        /// <param name="tex">texture for the particles</param>
        /// <param name="capacity">capacity of particles</param>
        private void initWithTexture(CCTexture2D tex, int capacity)
        {
            textureAtlas_ = CCTextureAtlas.textureAtlasWithTexture(tex, capacity);
            // The children array is sized to the atlas capacity.
            children_ = NSArray.arrayWithCapacity(capacity);
        }

        /// <summary>
        /// initializes the particle with a file
        /// </summary>
        /// <param name="fileImage">image file in which the particles are contained</param>
        /// <param name="capacity">capacity of particles</param>
        private void initWithFile(string fileImage, int capacity)
        {
            CCTexture2D texture2D = CCTextureCache.sharedTextureCache().addImage(fileImage);

            this.initWithTexture(texture2D, capacity);
        }	//initWithFile
		
		public override string description()
		{
			return string.Format("<{0} = {1} | Tag = {2}>", GetType().FullName, this, tag_);
		}

        private void addChild(CCParticleSystem child, int z, int aTag)
        {
			addChildHelper(child, z, aTag);
		}
		
		public override void addChild(CCNode child, int z, int aTag)
		{
			// Particle systems are inserted by z. Other nodes use the base append path.
			if(child is CCParticleSystem)
				addChild(child as CCParticleSystem, z, aTag);
			else
				base.addChild(child, z, aTag);
		}
		
		
        private int addChildHelper(CCNode child, int z, int aTag)
        {
			// children_ stays null until the first add if no init ran.
			if(children_ == null)
				children_ = NSArray.arrayWithCapacity(4);
			
			int newIndex;
			// This returns the first index whose z is strictly greater, so equal z values go after
			// the existing ones and keep their insertion order. For example, with z list
			// [0,1,1,3], z=1 is inserted at index 3.
			newIndex = searchNewPositionInChildrenForZ(z);			// sets new inserted child at the z location
			children_.insertObject(child, newIndex);
			
			child.blTag = aTag;
			child.zOrder = z;
			child.parent = this;
			
			if(isRunning_)
			{
				child.onEnter( );
				child.onEnterTransitionDidFinish( );
			}
			return newIndex;
		}	//addChildHelper
		
		
        private void reorderChild(CCParticleSystem child, int z)
        {
			// With one child there is nothing to reorder.
			if(children_.count() > 1)
			{
				int oldIndex = 0;
				int newIndex = 0;

				this.getCurrentIndex(ref oldIndex, ref newIndex, child, z);
                if(oldIndex != newIndex)
				{
					children_.removeObjectAtIndex(oldIndex);
					children_.insertObject(child, newIndex);
					// This refreshes the particle's placement after its position in the list
					// changes.
					child.updateWithNoTime();	// resorted positioning the particle in the gameObjectTransform for rendering order
				}
			}
			// The zOrder setter stores z before it calls back into reorderChild, so z is set here only
			// when it differs; the call back then finds the child in place.
			if(z != child.zOrder)
				child.zOrder = z;
		}
		
		public override void reorderChild(CCNode child, int z) { if(child is CCParticleSystem) reorderChild(child as CCParticleSystem, z); }

        /// <summary>
        /// gets current Index of the
        /// </summary>
        /// <param name="oldIndex">old index</param>
        /// <param name="newIndex">new index</param>
        /// <param name="child">child to compare with</param>
        /// <param name="z">depth index</param>
        private void getCurrentIndex(ref int oldIndex, ref int newIndex, CCNode child, int z)
		{
			bool foundCurrentIdx = false;
			bool foundNewIdx = false;
			int  minusOne = 0;


			int count = children_.count();
			for (int i=0; i<count; i++)
			{
				CCNode node = (CCNode)children_[i];
				
				// new index
				if(node.zOrder > z && !foundNewIdx)
				{
					newIndex = i;
					foundNewIdx = true;
					
					// Both indices are known, so the scan can stop early.
					if(foundCurrentIdx && foundNewIdx) break;	// can't find anything else
				}

				// current index
				if(child == node)
				{
					oldIndex = i;
					foundCurrentIdx = true;
					if(!foundNewIdx)
						minusOne = -1;
					
					if(foundCurrentIdx && foundNewIdx) break;	// can't find anything else
				}
			}
            if(!foundNewIdx)	// The new index has not yet been found
				newIndex = count;

			// When the child sits before its target slot, removing it first shifts every later
			// index down by one, so the target is pulled back by one. For example, with z list
			// [child(0),1,2], moving the child to z=1 finds index 2, and the -1 makes it 1, giving
			// [1,child,2].
			newIndex += minusOne;
		}

        private int searchNewPositionInChildrenForZ(int z)
        {
			int count = children_.count();
			
			for(int i=0;i<count;i++)
			{
				CCNode child = (CCNode)children_.objectAtIndex(i);
				if(child.zOrder > z)
					return i;
			}
			
			return count;
		}
		
		
        private void removeChild(CCParticleSystem child, bool doCleanup)
        {

			if(child == null) return;

			base.removeChild(child, doCleanup);
		}


        public override void removeChild(CCNode child, bool doCleanup)
        {
			if(child is CCParticleSystem)
				removeChild(child as CCParticleSystem, doCleanup);

        }

        private void removeChildAtIndex(int index, bool doCleanup)
        {
            removeChild((CCParticleSystem)children_.objectAtIndex(index), doCleanup);
        }

        public override void removeAllChildrenWithCleanup(bool doCleanup) { base.removeAllChildrenWithCleanup(doCleanup); }
		
        private void increaseAtlasCapacityTo(int quantity)
        {
			ccMacros.CCLOG(string.Format("cocos2d: CCParticleBatchNode: resizing TextureAtlas capacity from [{0}] to [{1}].", textureAtlas_.capacity, quantity));
		
			// The atlas keeps its old capacity when the resize fails. Only a warning is logged.
			if(!textureAtlas_.resizeCapacity(quantity))
            {
			// serious problems
			    ccMacros.CCLOGWARN("cocos2d: WARNING: Not enough memory to resize the atlas");
			}
		}
		
        /// <summary>
        /// disable a particle
        /// </summary>
        /// <param name="particleIndex"></param>
        public void disableParticle(int particleIndex)
        {
			// particleIndex must be within the atlas quads.
			ccV3F_C4B_T2F_Quad quad = textureAtlas_.quads[particleIndex];
			quad.br.vertices.x = quad.br.vertices.y = 0.0f;
			quad.tr.vertices.x = quad.tr.vertices.y = 0.0f;
			quad.tl.vertices.x = quad.tl.vertices.y = 0.0f;
			quad.bl.vertices.x = quad.bl.vertices.y = 0.0f;
		}

        private void insertChild(CCParticleSystem pSystem, int index)
        {

        }

        private void updateAllAtlasIndexes()
        {

        }


        #region CCTextureProtocol
        /// <summary>
        /// texture used for the batch.
        /// all children should have the same texture as the batch
        /// </summary>
        public CCTexture2D texture { get { return textureAtlas_.texture; } set { textureAtlas_.texture = value; } }
        #endregion CC TextureProtocol

    }	//class CCParticleBatchNode

	
#region CCParticleSystem
	[System.Serializable]
	public class tCCParticle
	{
		public class ModeA
		{
			public Vector2	dir;							// dirX and dirY
			public float	radialAccel;				// radial acceleration
			public float	tangentialAccel;			// tangential acceleration

			public ModeA() {}
		}
		
		public class ModeB
		{
			public float	angle;						// the starting angle of the particle
			public float	degreesPerSecond;			// the speed the particle will spin at
			public float	radius;						// the distance from the source position
			public float	deltaRadius;				// the amount the particle will change in size during its lifetime
			
			public ModeB()	{}
		}

		/// <summary>
		/// A and B are class references, so each is null until assigned.
		/// </summary>
		public struct Mode
		{
            public tCCParticle.ModeA A;          // A
            public tCCParticle.ModeB B;          // B
		}
		
		public Vector2	pos;						// vertices[0]
		public Vector2	startPos;

        public ccColor4F color;
		public ccColor4F deltaColor;
		
		public float size;
		public float deltaSize;
		
		public float rotation;
		public float deltaRotation;
		
		public float timeToLive;
		
		/// <summary>
		/// The particle's slot among the atlas quads.
		/// </summary>
		public int	atlasIndex;
		public Mode mode;

        public tCCParticle()
        {
        }
	}
#endregion CCParticleSystem
}
